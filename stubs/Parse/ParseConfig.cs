// Stand-in for Parse.ParseConfig of the Parse .NET/Unity SDK: the params of GET /config. The last
// one fetched is kept in parse-config.json in StandIn.Settings.DataFolder, as the SDK keeps it.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseConfig
    {
        static ParseConfig s_current;
        static string s_currentFolder;

        readonly Dictionary<string, object> m_params;

        ParseConfig(Dictionary<string, object> parameters)
        {
            m_params = parameters;
        }

        static string FilePath
        {
            get { return Path.Combine(StandIn.Settings.DataFolder, "parse-config.json"); }
        }

        /// <summary>The last config fetched; an empty one before any fetch.</summary>
        public static ParseConfig CurrentConfig
        {
            get
            {
                if (s_currentFolder != StandIn.Settings.DataFolder)
                {
                    s_currentFolder = StandIn.Settings.DataFolder;
                    s_current = new ParseConfig(File.Exists(FilePath) ? Read(File.ReadAllText(FilePath)) : new Dictionary<string, object>());
                }
                return s_current;
            }
        }

        static Dictionary<string, object> Read(string json)
        {
            Dictionary<string, object> answer = (Dictionary<string, object>)ParseRest.Decode(JsonDocument.Parse(json).RootElement);
            return (Dictionary<string, object>)answer["params"];
        }

        public static Task<ParseConfig> GetAsync()
        {
            return ParseRest.Run(() =>
            {
                Dictionary<string, object> answer = (Dictionary<string, object>)ParseRest.Call("GET", "/config", null);
                s_current = new ParseConfig((Dictionary<string, object>)answer["params"]);
                s_currentFolder = StandIn.Settings.DataFolder;
                Directory.CreateDirectory(s_currentFolder);
                File.WriteAllText(FilePath, new System.Text.Json.Nodes.JsonObject { ["params"] = ParseRest.Encode(s_current.m_params) }.ToJsonString());
                return s_current;
            });
        }

        public T Get<T>(string key)
        {
            return ParseRest.ConvertTo<T>(m_params[key]);
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            result = default(T);
            if (!m_params.TryGetValue(key, out object value))
                return false;
            // Only InvalidCastException is caught here, so any other exception from
            // ParseRest.ConvertTo reaches the caller. The SDK's TryGetValue returns false whatever
            // the conversion throws.
            try
            {
                result = ParseRest.ConvertTo<T>(value);
                return true;
            }
            catch (System.InvalidCastException)
            {
                return false;
            }
        }
    }
}
