// Stands in for the Unity engine: JsonUtility (through System.Text.Json) and WWW / WWWForm (through HttpClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Public fields and [SerializeField] private fields, as Unity's serializer takes them; no properties.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
        };

        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            info.Properties.Clear();
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields are kept whatever their type here, while Unity's serializer skips
                    // fields of custom classes not marked [Serializable]; static and readonly
                    // fields are left out in both.
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                    {
                        var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                        p.Get = f.GetValue;
                        p.Set = f.SetValue;
                        info.Properties.Add(p);
                    }
                }
            }
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }

    /// <summary>
    /// Fetches the url in the background: a GET, or a POST when there is post data; file:// urls
    /// read the file. error stays null on success.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        volatile bool done;

        public bool isDone => done;
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public string error { get; private set; }

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    {
                        bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                    }
                    else
                    {
                        var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                        if (postData != null)
                        {
                            req.Content = new ByteArrayContent(postData);
                            req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }
                        foreach (var h in headers ?? new Dictionary<string, string>())
                        {
                            if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            {
                                req.Content.Headers.Remove(h.Key);
                                req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                        using (var res = await http.SendAsync(req))
                        {
                            bytes = await res.Content.ReadAsByteArrayAsync();
                            if (!res.IsSuccessStatusCode)
                            {
                                error = (int)res.StatusCode + " " + res.ReasonPhrase;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done = true;
            });
        }
    }
}
