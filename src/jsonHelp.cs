/*
 * Parses a JSON text into a Jayrock JsonObject by importing it through a text reader over the
 * string.
 */
using System.IO;
using Jayrock.Json;

namespace seldanix
{
    class jsonHelp
    {
        public static JsonObject convertJsonData(string jsonData)
        {
            JsonReader jsonreader = new JsonTextReader(new StringReader(jsonData));
            JsonObject json = new JsonObject();
            json.Import(jsonreader);
            return json;
        }
    }
}
