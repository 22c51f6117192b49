// Stand-in for Parse.ParseFile of the Parse .NET/Unity SDK: bytes uploaded to parse-server's
// files endpoint; Url is the real http address the server gives back.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseFile
    {
        readonly byte[] m_data;
        readonly string m_mimeType;

        public ParseFile(string name, byte[] data, string mimeType)
        {
            Name = name;
            m_data = data;
            m_mimeType = mimeType;
        }

        internal ParseFile(string name, Uri url)
        {
            Name = name;
            Url = url;
        }

        /// <summary>The name given, then the server's name for the stored file.</summary>
        internal string Name { get; private set; }

        public Uri Url { get; private set; }

        public Task SaveAsync()
        {
            return ParseRest.Run(Save);
        }

        internal void Save()
        {
            if (Url != null)
                return;
            ByteArrayContent content = new ByteArrayContent(m_data);
            content.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(m_mimeType) ? "application/octet-stream" : m_mimeType);
            Dictionary<string, object> answer = (Dictionary<string, object>)ParseRest.Send("POST", "/files/" + Uri.EscapeDataString(Name), content);
            Name = (string)answer["name"];
            Url = new Uri((string)answer["url"]);
        }
    }
}
