/*
 * Tests JsonObject.Parse and ToString against a sample package file, leading whitespace and a byte
 * order mark, and values that come back as their narrowest number type. Further tests cover
 * escaped quotes, backslashes and newlines, and check that written text parses back to identical
 * text.
 */
using System;
using System.IO;
using System.Json;
using Xunit;

namespace Json.Tests
{
    public class JsonObjectTests
    {
        private static string ReadSample()
        {
            // The sample is resolved next to the test binaries, so Data/iXInstallmanager.json must
            // be copied to the output directory.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "iXInstallmanager.json"));
        }

        [Fact]
        public void PackageListParsesIntoLanguagesAsTheProgramReadsThem()
        {
            string json = ReadSample();
            // The version line that iXInstallManagerViewModel.ParseJsonVersion reads comes first.
            Assert.Matches(@"^\/\/..Version..(?<content>.*)\n", json);

            // Parse receives the whole text, version line included, and the languages sit under
            // the root key.
            JsonObject languages = JsonObject.Parse(json).GetElementByKey("root").Value as JsonObject;
            // ConvertAll keeps element order, so DE must precede EN, which is why index 1 below is
            // EN.
            Assert.Equal(new[] { "DE", "EN" }, languages.ConvertAll(l => l.Key));

            JsonObject en = (JsonObject)languages[1].Value;
            Assert.Equal("iX 2021 Installmanager", ((JsonObject)en.GetElementByKey("Header").Value).GetElementByKey("DialogTitle").Value);
            Assert.Equal("Download again", ((JsonObject)en.GetElementByKey("Buttons").Value).GetElementByKey("DownloadAgain").Value);
            Assert.Equal("Cancel the download?", ((JsonObject)en.GetElementByKey("Messages").Value).GetElementByKey("MsgCancel").Value);

            JsonArray footer = (JsonArray)en.GetElementByKey("Footer").Value;
            Assert.Equal("Example Ltd.", ((JsonObject)footer[1]).GetElementByKey("Company").Value);

            JsonObject package = (JsonObject)((JsonArray)en.GetElementByKey("Packages").Value)[0];
            Assert.Equal("250 MB", package.GetElementByKey("FileSize").Value);
            Assert.Equal("/lang=EN", package.GetElementByKey("InstallParam").Value);
            JsonObject collapsible = (JsonObject)((JsonArray)package.GetElementByKey("Collapsible").Value)[0];
            Assert.Equal("[i]Faster calculation[/i]", collapsible.GetElementByKey("Description").Value);
        }

        [Theory]
        [InlineData("\n  {\"a\": 1, \"b\": \"x\"}")]
        [InlineData("\uFEFF{\"a\": 1, \"b\": \"x\"}")]
        public void ObjectAfterWhitespaceOrByteOrderMarkIsReadWhole(string text)
        {
            JsonObject json = JsonObject.Parse(text);

            // A small integer comes back as sbyte, so the expected value is cast for Assert.Equal
            // to match.
            Assert.Equal((sbyte)1, json.GetElementByKey("a").Value);
            Assert.Equal("x", json.GetElementByKey("b").Value);
        }

        [Fact]
        public void ScalarsComeBackAsTheirNarrowestType()
        {
            // 5 fits sbyte (up to 127), 300 needs short, and 70000 exceeds short's 32767, so it
            // comes back as int.
            JsonObject json = JsonObject.Parse("{\"a\": 5, \"b\": 300, \"c\": 70000, \"d\": true, \"e\": null, \"f\": [], \"g\": [ 7 ], \"h\": \"say \\\"hi\\\"\"}");

            Assert.IsType<sbyte>(json.GetElementByKey("a").Value);
            Assert.IsType<short>(json.GetElementByKey("b").Value);
            Assert.Equal(70000, json.GetElementByKey("c").Value);
            Assert.Equal(true, json.GetElementByKey("d").Value);
            Assert.Null(json.GetElementByKey("e").Value);
            Assert.Empty(Assert.IsType<JsonArray>(json.GetElementByKey("f").Value));
            Assert.Equal((sbyte)7, Assert.Single(Assert.IsType<JsonArray>(json.GetElementByKey("g").Value)));
            Assert.Equal("say \"hi\"", json.GetElementByKey("h").Value);
            // Escaped quotes survive ToString and a second Parse.
            Assert.Equal("say \"hi\"", JsonObject.Parse(json.ToString()).GetElementByKey("h").Value);
            Assert.Equal("C:\\iX\n\u00e9", JsonObject.Parse(@"{""i"": ""C:\\iX\n\u00e9""}").GetElementByKey("i").Value);
        }

        [Fact]
        public void WrittenTextParsesBackToTheSameText()
        {
            // The sample is checked for stability after one write: the second write is compared
            // with the first, not with the file's text.
            string written = JsonObject.Parse(ReadSample()).ToString();
            Assert.Equal(written, JsonObject.Parse(written).ToString());

            written = JsonObject.Parse("{\"a\": [1, true, null, \"\\\"x\\\"\", []], \"b\": {\"c\": -5, \"d\": false, \"e\": null}}").ToString();
            // The expected string pins the writer's exact spacing, such as " : " between key and
            // value, so any layout change in ToString fails here.
            Assert.Equal("{\"a\" : [1,true, null,\"\\\"x\\\"\",[]],\"b\" : {\"c\" : -5,\"d\" : false,\"e\" : null}}", written);
            Assert.Equal(written, JsonObject.Parse(written).ToString());

            JsonObject paths = new JsonObject { new JsonElement { Key = "p", Value = "C:\\Temp\\\n" }, new JsonElement { Key = "q", Value = new JsonArray { "C:\\Temp\\\n" } } };
            Assert.Equal(@"{""p"" : ""C:\\Temp\\\u000a"",""q"" : [""C:\\Temp\\\u000a""]}", paths.ToString());
            JsonObject read = JsonObject.Parse(paths.ToString());
            Assert.Equal("C:\\Temp\\\n", read.GetElementByKey("p").Value);
            Assert.Equal("C:\\Temp\\\n", ((JsonArray)read.GetElementByKey("q").Value)[0]);
        }
    }
}
