// Stand-in for Parse.ParseCloud of the Parse .NET/Unity SDK: POST /functions/<name> on parse-server.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseRest.Run(() =>
            {
                Dictionary<string, object> answer = (Dictionary<string, object>)ParseRest.Call("POST", "/functions/" + name, ParseRest.Encode(parameters) ?? new JsonObject());
                return ParseRest.ConvertTo<T>(answer["result"]);
            });
        }
    }
}
