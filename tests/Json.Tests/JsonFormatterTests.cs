/*
 * Tests JsonFormatter by round-tripping private test types through a MemoryStream and comparing
 * them with value equality. The round trip is also run under two cultures so decimal handling
 * cannot depend on the current culture. A third test checks that null, unmarked types and
 * reordered fields are rejected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Json;
using Xunit;

namespace Json.Tests
{
    public class JsonFormatterTests
    {
        /// <summary>
        /// GetHashCode uses only _count, which stays consistent with Equals because equal instances
        /// always share _count.
        /// </summary>
        [Serializable]
        private class Inner
        {
            private int _count;
            private string _name;

            public Inner(int count, string name)
            {
                _count = count;
                _name = name;
            }

            public override bool Equals(object obj)
            {
                Inner other = obj as Inner;
                return other != null && other._count == _count && other._name == _name;
            }

            public override int GetHashCode()
            {
                return _count;
            }
        }

        /// <summary>
        /// Holds private and public fields of several kinds (numbers, bool, arrays, nested object,
        /// null, double, string) so one round trip covers each of them. Equals uses object.Equals
        /// for _inner, so a null inner compares without throwing.
        /// </summary>
        [Serializable]
        private class Package
        {
            private int _size;
            private string _title;
            private bool _installed;
            private int[] _parts;
            private Inner _inner;
            private string _missing = null;
            private double _ratio = 0.1;
            private double[] _weights = { 9.99, 0.5 };
            /// <summary>
            /// A non-ASCII character, an embedded quote and backslashes check that escaping
            /// survives being read back.
            /// </summary>
            private string _message = "Preis 5 € für \"iX\" in C:\\iX\\";
            public string Publisher = "Example Ltd.";

            public Package(int size, string title, bool installed, int[] parts, Inner inner)
            {
                _size = size;
                _title = title;
                _installed = installed;
                _parts = parts;
                _inner = inner;
            }

            public override bool Equals(object obj)
            {
                Package other = obj as Package;
                return other != null && other._size == _size && other._title == _title && other._installed == _installed &&
                    System.Linq.Enumerable.SequenceEqual(other._parts, _parts) &&
                    Equals(other._inner, _inner) && other._missing == _missing && other._ratio == _ratio &&
                    System.Linq.Enumerable.SequenceEqual(other._weights, _weights) && other._message == _message && other.Publisher == Publisher;
            }

            public override int GetHashCode()
            {
                return _size;
            }
        }

        /// <summary>
        /// Unlike the two classes above, this type carries no [Serializable] attribute.
        /// </summary>
        private class NotSerializable
        {
        }

        [Fact]
        public void SerializedObjectComesBackEqual()
        {
            // When read back narrowest-first, 1, 300 and 70000 need sbyte, short and int, and -3
            // adds a negative value.
            Package package = new Package(1000, "iX Setup", true, new[] { 1, 300, 70000 }, new Inner(-3, "nested"));
            MemoryStream stream = new MemoryStream();

            // Deserialize gets the same stream straight after Serialize, with no seek in between.
            JsonFormatter.Serialize(package, stream);

            Assert.Equal(package, JsonFormatter.Deserialize(typeof(Package), stream));
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void DecimalsReadTheSameInEveryCulture(string culture)
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // An empty name gives the invariant culture. de-DE uses a comma as its decimal
            // separator, so 2.5 and 0.1 must not be read or written through the current culture.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                Assert.Equal(2.5f, JsonObject.Parse("{\"a\": 2.5}").GetElementByKey("a").Value);

                Package package = new Package(1, "x", false, new int[0], null);
                MemoryStream stream = new MemoryStream();
                JsonFormatter.Serialize(package, stream);
                Assert.Equal(package, JsonFormatter.Deserialize(typeof(Package), stream));
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests
                // running under de-DE.
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void UnsupportedInputThrows()
        {
            // Assert.Throws<Exception> passes only for exactly System.Exception, not for any
            // subclass.
            Assert.Throws<Exception>(() => JsonFormatter.Serialize(null, new MemoryStream()));
            Assert.Throws<Exception>(() => JsonFormatter.Serialize(new NotSerializable(), new MemoryStream()));

            // The fields appear in reverse of their declaration order, and the test expects this
            // to throw.
            MemoryStream reordered = new MemoryStream(System.Text.Encoding.ASCII.GetBytes("{\"_name\" : \"x\",\"_count\" : 1}"));
            Assert.Throws<Exception>(() => JsonFormatter.Deserialize(typeof(Inner), reordered));
        }
    }
}
