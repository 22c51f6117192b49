// Stand-in settings: what the engine and the plug-ins would learn from the device and the build.
// The host sets them before it loads scene 0; each has a default from the environment.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIn
{
    public static class Settings
    {
        static string Env(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>Application.productName: Keto, Paleo, Macros, Fasting or Workout.</summary>
        public static string ProductName = Env("APP_PRODUCT", "Keto");

        /// <summary>Folder that holds PlayerPrefs and persistentDataPath.</summary>
        public static string DataFolder = Env("APP_DATA_DIR", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".app-host"));

        /// <summary>SystemInfo.deviceUniqueIdentifier.</summary>
        public static string DeviceId = Env("APP_DEVICE_ID", Environment.MachineName.ToLowerInvariant() + "-host");

        /// <summary>The parse-server that the Parse client talks to.</summary>
        public static string ServerUrl = Env("PARSE_SERVER_URL", "http://127.0.0.1:1337/parse");
        public static string AppId = Env("PARSE_APP_ID", "app");

        /// <summary>Folder that Resources.Load reads (src/Resources).</summary>
        public static string ResourcesFolder = Env("APP_RESOURCES_DIR", FindResources());

        /// <summary>Outside host names that the code names, mapped to stand-in servers on this machine.</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>
        {
            { "api.nutritionix.com", Env("NUTRITION_API_URL", "http://127.0.0.1:1338") },
        };

        /// <summary>Rewrites an outside address to the stand-in server that serves it here.</summary>
        public static string MapUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return url;
            // The local server speaks plain HTTP; the app asks for its files over HTTPS.
            Uri server = new Uri(ServerUrl);
            if (uri.Scheme == "https" && uri.Authority == server.Authority)
                return server.Scheme + "://" + uri.Authority + uri.PathAndQuery;
            if (!HostMap.TryGetValue(uri.Host, out string local))
                return url;
            return local.TrimEnd('/') + uri.PathAndQuery;
        }

        static string FindResources()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Resources");
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "src", "Resources");
        }
    }
}
