// Stand-in for the Parse SDK's internals: REST calls to parse-server (StandIn.Settings.ServerUrl)
// and the REST JSON encoding of values. Each call runs at once on the caller's thread and its
// Task comes back already completed or faulted, so the app's coroutines see it done next check.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    internal static class ParseRest
    {
        const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>The server's mount path ("/parse"), which batch requests name.</summary>
        public static string MountPath
        {
            get { return new Uri(StandIn.Settings.ServerUrl).AbsolutePath.TrimEnd('/'); }
        }

        /// <summary>Sends one request and returns the decoded answer; a failure throws ParseException.</summary>
        public static object Call(string method, string path, JsonNode body, bool withSession = true)
        {
            HttpContent content = null;
            if (body != null)
                content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            return Send(method, path, content, withSession);
        }

        public static object Send(string method, string path, HttpContent content, bool withSession = true)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), StandIn.Settings.ServerUrl.TrimEnd('/') + path);
            request.Headers.Add("X-Parse-Application-Id", StandIn.Settings.AppId);
            if (withSession)
            {
                string token = ParseUser.CurrentSessionToken;
                if (!string.IsNullOrEmpty(token))
                    request.Headers.Add("X-Parse-Session-Token", token);
            }
            request.Content = content;

            HttpResponseMessage response;
            string text;
            try
            {
                response = s_client.Send(request);
                using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                    text = reader.ReadToEnd();
            }
            catch (HttpRequestException e)
            {
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed, e.Message);
            }
            catch (OperationCanceledException)
            {
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "The request timed out.");
            }

            object answer = null;
            try
            {
                answer = text.Length == 0 ? null : Decode(JsonDocument.Parse(text).RootElement);
            }
            catch (JsonException)
            {
            }
            if (!response.IsSuccessStatusCode)
            {
                Dictionary<string, object> error = answer as Dictionary<string, object>;
                if (error != null && error.ContainsKey("code"))
                    throw new ParseException((ParseException.ErrorCode)Convert.ToInt32(error["code"]), error.ContainsKey("error") ? error["error"] as string : text);
                throw new ParseException(ParseException.ErrorCode.OtherCause, (int)response.StatusCode + " " + text);
            }
            return answer;
        }

        /// <summary>Runs the work now and hands back a completed or faulted task.</summary>
        public static Task Run(Action work)
        {
            try
            {
                work();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        // ---- REST JSON -> .NET values, as the SDK hands them to the app

        public static object Decode(JsonElement json)
        {
            switch (json.ValueKind)
            {
                case JsonValueKind.String:
                    return json.GetString();
                case JsonValueKind.Number:
                    if (json.TryGetInt64(out long whole))
                        return whole;
                    return json.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in json.EnumerateArray())
                        list.Add(Decode(item));
                    return list;
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in json.EnumerateObject())
                        dict[property.Name] = Decode(property.Value);
                    return DecodeTyped(dict);
                default:
                    return null;
            }
        }

        static object DecodeTyped(Dictionary<string, object> dict)
        {
            if (!dict.ContainsKey("__type"))
                return dict;
            switch (dict["__type"] as string)
            {
                case "Date":
                    return ParseDate(dict["iso"]);
                case "Pointer":
                    return ParseObject.CreateWithoutData(dict["className"] as string, dict["objectId"] as string);
                case "Object":
                    ParseObject obj = ParseObject.Create(dict["className"] as string);
                    obj.Apply(dict, false);
                    return obj;
                case "File":
                    return new ParseFile(dict["name"] as string, new Uri(dict["url"] as string));
                case "GeoPoint":
                    return new ParseGeoPoint(Convert.ToDouble(dict["latitude"]), Convert.ToDouble(dict["longitude"]));
                default:
                    return dict;
            }
        }

        public static DateTime? ParseDate(object value)
        {
            if (value is DateTime)
                return (DateTime)value;
            if (!(value is string))
                return null;
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static string FormatDate(DateTime date)
        {
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        // ---- .NET values -> REST JSON

        public static JsonNode Encode(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return JsonValue.Create(s);
                case bool b:
                    return JsonValue.Create(b);
                case float f:
                    // The shortest text of the float, so 0.1f goes out as 0.1.
                    return JsonValue.Create(double.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                case double d:
                    return JsonValue.Create(d);
                case decimal m:
                    return JsonValue.Create((double)m);
                case int _:
                case long _:
                case short _:
                case byte _:
                case sbyte _:
                case ushort _:
                case uint _:
                case ulong _:
                    return JsonValue.Create(Convert.ToInt64(value));
                case DateTime date:
                    return new JsonObject { ["__type"] = "Date", ["iso"] = FormatDate(date) };
                case ParseObject obj:
                    return new JsonObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
                case ParseFile file:
                    return new JsonObject { ["__type"] = "File", ["name"] = file.Name };
                case ParseGeoPoint point:
                    return new JsonObject { ["__type"] = "GeoPoint", ["latitude"] = point.Latitude, ["longitude"] = point.Longitude };
                case ParseACL acl:
                    return acl.ToJson();
                case IDictionary dict:
                    JsonObject json = new JsonObject();
                    foreach (DictionaryEntry entry in dict)
                        json[entry.Key.ToString()] = Encode(entry.Value);
                    return json;
                case IEnumerable items:
                    JsonArray array = new JsonArray();
                    foreach (object item in items)
                        array.Add(Encode(item));
                    return array;
                default:
                    throw new ArgumentException("Unable to encode objects of type " + value.GetType());
            }
        }

        // ---- conversion of decoded values to what the app asks for (Get<T>, TryGetValue<T>)

        public static T ConvertTo<T>(object value)
        {
            return (T)ConvertTo(value, typeof(T));
        }

        static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (IsNumber(value.GetType()) && IsNumber(target))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            if (value is IList list)
            {
                if (target.IsArray)
                {
                    Array array = Array.CreateInstance(target.GetElementType(), list.Count);
                    for (int i = 0; i < list.Count; i++)
                        array.SetValue(ConvertTo(list[i], target.GetElementType()), i);
                    return array;
                }
                if (target.IsGenericType && target.IsAssignableFrom(typeof(List<>).MakeGenericType(target.GetGenericArguments()[0])))
                {
                    Type element = target.GetGenericArguments()[0];
                    IList converted = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (object item in list)
                        converted.Add(ConvertTo(item, element));
                    return converted;
                }
            }
            throw new InvalidCastException("Unable to convert " + value.GetType() + " to " + type);
        }

        static bool IsNumber(Type type)
        {
            return type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double)
                || type == typeof(short) || type == typeof(byte) || type == typeof(decimal) || type == typeof(uint)
                || type == typeof(ulong) || type == typeof(ushort) || type == typeof(sbyte);
        }
    }
}
