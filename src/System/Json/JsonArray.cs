using System.Collections.Generic;

namespace System.Json
{
    /// <summary>
    /// Array wrapper class
    /// </summary>
    public sealed class JsonArray : List<Object>
    {
        /// <summary>
        /// Convert your array to a Json string
        /// </summary>
        /// <returns>Json string</returns>
        public override string ToString()
        {
            // Elements are joined by appending, so building the string costs quadratic time in the
            // element count.
            string json = "[";
            foreach (object obj in this)
            {
                if(obj is JsonObject || obj is JsonArray)
                {
                    json += (json == "[" ? "" : ",") + obj;
                }
                else if (obj is short || obj is ushort || obj is int || obj is uint || obj is long || obj is ulong ||
                         obj is float || obj is double || obj is decimal || obj is byte || obj is sbyte)
                {
                    // Doubles use the round-trip format so that they parse back to the same value;
                    // commas are replaced because culture formatting may produce a decimal comma.
                    json += (json == "[" ? "" : ",") + ((obj is double) ? ((double)obj).ToString("r") : obj).ToString().Replace(',', '.');
                }
                else if (obj is bool)
                {
                    json += (json == "[" ? "" : ",") + obj.ToString().ToLower();
                }
                else if (obj == null)
                {
                    // The null literal keeps its leading space, so [1,null] is written as [1,
                    // null].
                    json += (json == "[" ? "" : ",") + " null";
                }
                else if(obj is char || obj is string)
                {
                    json += (json == "[" ? "" : ",") + "\"" + JsonObject.js_escape(obj.ToString()) + "\"";
                }
                else
                {
                    json += (json == "[" ? "" : ",") + "\"" + obj + "\"";
                }
            }
            json += "]";
            return json;
        }
    }
}
