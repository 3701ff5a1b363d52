namespace System.Json
{
    /// <summary>
    /// Element wrapper class (Key and Value)
    /// </summary>
    public sealed class JsonElement
    {
        /// <summary>
        /// Key of the element
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Value of the element
        /// </summary>
        public Object Value { get; set; }

        /// <summary>
        /// Constructor, initialize all
        /// </summary>
        public JsonElement()
        {
            Key = null;
            Value = null;
        }

        /// <summary>
        /// Convert your array to a Json string
        /// </summary>
        /// <returns>Json string</returns>
        public override string ToString()
        {
            if (Value == null)
            {
                // Keys are written without escaping.
                return "\"" + Key + "\" : null";
            }
            else if (Value is JsonArray || Value is JsonObject)
            {
                return "\"" + Key + "\" : " + Value;
            }
            else if (Value is short || Value is ushort || Value is int || Value is uint || Value is long || Value is ulong ||
                     Value is float || Value is double || Value is decimal || Value is byte || Value is sbyte)
            {
                // The round-trip format and comma replacement match JsonArray, so numbers are
                // written the same way in both places.
                return "\"" + Key + "\" : " + ((Value is double) ? ((double)Value).ToString("r") : Value).ToString().Replace(',', '.');
            }
            else if (Value is bool)
            {
                // Booleans are lowercased to give true and false, as JsonArray writes them.
                return "\"" + Key + "\" : " + Value.ToString().ToLower();
            }
            else if (Value is char || Value is string)
            {
                return "\"" + Key + "\" : \"" + JsonObject.js_escape(Value.ToString()) + "\"";
            }
            else
            {
                return "\"" + Key + "\" : \"" + Value + "\"";
            }
        }
    }
}
