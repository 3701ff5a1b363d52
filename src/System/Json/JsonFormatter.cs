using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace System.Json
{
    /// <summary>
    /// Object and stream Json converter class
    /// </summary>
    public sealed class JsonFormatter
    {
        /// <summary>
        /// Serialize an object into a Json stream
        /// </summary>
        /// <param name="obj">Object to Serialize</param>
        /// <param name="stream">The stream we will Write</param>
        public static void Serialize(object obj, Stream stream)
        {
            if (obj == null)
            {
                throw new Exception("Null object can not be serialized");
            }
            // This only checks the Serializable attribute on the type; the members are then read
            // through FormatterServices.
            if (!obj.GetType().IsSerializable)
            {
                throw new Exception("Class object is not a serializable");
            }

            // A type with no serializable members returns the object itself; it is written as an
            // empty object.
            JsonObject js = serialize(obj) as JsonObject ?? new JsonObject();
            // The text is written as UTF-8, which holds any character.
            byte[] buffer = Encoding.UTF8.GetBytes(js.ToString());
            stream.Write(buffer, 0, buffer.Length);
            // rewind to the begin
            stream.Position = 0;
        }

        /// <summary>
        /// Convert string into Json format
        /// </summary>
        /// <param name="obj">Object to Serialize</param>
        /// <returns>JsonObject - array or single object</returns>
        private static object serialize(object obj)
        {
            MemberInfo[] TableOfFields = FormatterServices.GetSerializableMembers(obj.GetType());
            object[] TableOfObjects = FormatterServices.GetObjectData(obj, TableOfFields);

            JsonObject Fields = new JsonObject();
            int i = 0;
            foreach (object item in TableOfObjects)
            {
                // The checks are ordered so that an array is caught first, then null and value
                // types are stored as they are, and any other reference type is recursed into.
                if (item != null && item is Array) // serialize field inside field
                {
                    Fields.Add(new JsonElement() { Key = TableOfFields[i++].Name, Value = serializeArray(item) });
                }
                else if (item == null || item.GetType().IsValueType)
                {
                    Fields.Add(new JsonElement() { Key = TableOfFields[i++].Name, Value = item });
                }
                else
                {
                    Fields.Add(new JsonElement() { Key = TableOfFields[i++].Name, Value = serialize(item) });
                }
            }
            // A type with no serializable members, such as string, is returned as it is and
            // becomes a leaf value.
            if (TableOfFields.Length == 0)
                return obj;
            return Fields;
        }

        /// <summary>
        /// Convert string into Json fomrat with [ ] brackets (array)
        /// </summary>
        /// <param name="obj">Object to Serialize</param>
        /// <returns>JsonArray - array</returns>
        private static JsonArray serializeArray(object obj)
        {
            JsonArray TableOfValues = new JsonArray();
            Array array = (Array)obj;
            for (int i = 0; i < array.Length; i++)
            {
                if (array.GetValue(i) == null || array.GetValue(i).GetType().IsValueType)
                {
                    TableOfValues.Add(array.GetValue(i));
                }
                else if (array.GetValue(i) is Array)
                {
                    TableOfValues.Add(serializeArray(array.GetValue(i)));
                }
                else
                {
                    TableOfValues.Add(serialize(array.GetValue(i)));
                }
            }
            return TableOfValues;
        }

        /// <summary>
        /// Deserialize a Json stream into an object
        /// </summary>
        /// <param name="type">Type of the object</param>
        /// <param name="stream">Stream the we will Read</param>
        /// <returns>The Object</returns>
        public static object Deserialize(Type type, Stream stream)
        {
            if (!type.IsSerializable)
            {
                throw new Exception("Class object is not a serializable");
            }

            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            // The bytes are read as UTF-8, as Serialize writes them.
            string json = Encoding.UTF8.GetString(buffer);
            return deserialize(JsonObject.Parse(json), type);
        }


        /// <summary>
        /// Convert Json into class format
        /// </summary>
        /// <param name="js">JsonObject</param>
        /// <param name="to">Type</param>
        /// <returns>A copied of our serialized class</returns>
        private static object deserialize(object js, Type to)
        {
            if (js is JsonObject)
            {
                MemberInfo[] ClassFields = FormatterServices.GetSerializableMembers(to);
                object[] ClassObjects = FormatterServices.GetObjectData(FormatterServices.GetSafeUninitializedObject(to), ClassFields);
                int i = 0;
                foreach (JsonElement element in (JsonObject)js)
                {
                    // Elements must appear in the same order as GetSerializableMembers returns the
                    // fields. The positions are matched by index, and a key mismatch throws.
                    if (element.Key != ClassFields[i].Name)
                        throw new Exception("Class doesn't much Json format");
                    object obj = ClassObjects[i];
                    Type fieldType = to.GetField(ClassFields[i].Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FieldType;

                    // The field's default value, taken from an uninitialized instance, chooses the
                    // conversion, because parsed numbers may come back as a narrower type.
                    if (element.Value == null)
                        ClassObjects[i] = null;
                    else if (obj is short)
                        ClassObjects[i] = Convert.ToInt16(element.Value);
                    else if (obj is ushort)
                        ClassObjects[i] = Convert.ToUInt16(element.Value);
                    else if (obj is int)
                        ClassObjects[i] = Convert.ToInt32(element.Value);
                    else if (obj is uint)
                        ClassObjects[i] = Convert.ToUInt32(element.Value);
                    else if (obj is long)
                        ClassObjects[i] = Convert.ToInt64(element.Value);
                    else if (obj is ulong)
                        ClassObjects[i] = Convert.ToUInt64(element.Value);
                    else if (obj is float)
                        ClassObjects[i] = Convert.ToSingle(element.Value);
                    else if (obj is double)
                        ClassObjects[i] = Convert.ToDouble(widenFloat(element.Value, typeof(double)));
                    else if (obj is decimal)
                        ClassObjects[i] = Convert.ToDecimal(widenFloat(element.Value, typeof(decimal)));
                    else if (obj is byte)
                        ClassObjects[i] = Convert.ToByte(element.Value);
                    else if (obj is sbyte)
                        ClassObjects[i] = Convert.ToSByte(element.Value);
                    else if (obj is char)
                        ClassObjects[i] = Convert.ToChar(element.Value);
                    else if (obj is bool)
                        ClassObjects[i] = Convert.ToBoolean(element.Value);
                    else if (fieldType.IsEnum)
                        ClassObjects[i] = Enum.Parse(fieldType, element.Value.ToString());
                    else if (fieldType.IsArray)
                        ClassObjects[i] = deserializeArray(element.Value, fieldType);
                    else
                        ClassObjects[i] = deserialize(element.Value, fieldType);
                    i++;
                }
                return FormatterServices.PopulateObjectMembers(FormatterServices.GetSafeUninitializedObject(to), ClassFields, ClassObjects);
            }
            return js;
        }

        /// <summary>
        /// A parsed float that goes into a double or decimal is taken from its text, because the
        /// widened float would carry its error (0.1 would become 0.10000000149011612)
        /// </summary>
        /// <param name="value">Parsed value</param>
        /// <param name="to">Type it goes into</param>
        /// <returns>The float's text, else the value</returns>
        private static object widenFloat(object value, Type to)
        {
            if (value is float && (to == typeof(double) || to == typeof(decimal)))
                return value.ToString();
            return value;
        }

        /// <summary>
        /// Convert Json [] into array
        /// </summary>
        /// <param name="obj">JsonArray</param>
        /// <param name="to">Type</param>
        /// <returns></returns>
        private static object deserializeArray(object obj, Type to)
        {
            // The element type is found by stripping the trailing "[]" from the name. For example,
            // "System.Int32[][]" becomes "System.Int32[]".
            string fn = to.FullName.Contains("[]") ? to.FullName.Remove(to.FullName.Length - 2) : to.FullName; // remove one dim of the array
            Type type = Type.GetType(fn);
            // A type outside mscorlib is not found by its bare name, so the search is retried with
            // the assembly-qualified name.
            if (type == null)
            {
                string[] af = to.AssemblyQualifiedName.Split(',');
                fn = af[0].Trim();
                fn = fn.Contains("[]") ? fn.Remove(fn.Length - 2) : fn; // remove one dim of the array
                for (int i = 1; i < af.Length; i++)
                {
                    fn += "," + af[i];
                }
                type = Type.GetType(fn);
            }

            JsonArray js = (JsonArray)obj;
            Array array = Array.CreateInstance(type, js.Count); // inisialize the array

            for (int i = 0; i < js.Count; i++)
            {
                if (js[i] is JsonArray)
                {
                    array.SetValue(deserializeArray(js[i], type), i);
                }
                else if (js[i] is JsonObject)
                {
                    // When the element type is object, the parsed JsonObject is stored as it is,
                    // because there is no type to map it to.
                    if (type == typeof(object))
                    {
                        array.SetValue(js[i], i);
                    }
                    else
                    {
                        array.SetValue(deserialize(js[i], type), i);
                    }
                }
                else
                {
                    if (type.IsEnum)
                        array.SetValue(Enum.Parse(type, js[i].ToString()), i);
                    else if (type == typeof(char))
                        array.SetValue(Convert.ChangeType(deserialize(js[i].ToString(), type), type), i);
                    else
                        array.SetValue(Convert.ChangeType(deserialize(widenFloat(js[i], type), type), type), i);
                }
            }
            return array;
        }
    }
}
