// Stand-in for NCMB (NIFCLOUD mobile backend SDK): no server; every object is kept in one JSON file,
// persistentDataPath/NCMB.json ({"ClassName": [{"objectId": ..., "createDate": ..., fields...}]}), and
// queries are answered from it. Callbacks answer at once. Numbers read back from the file are long or double.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace NCMB
{
    public delegate void NCMBCallback(NCMBException error);
    public delegate void NCMBQueryCallback<T>(List<T> objects, NCMBException error);

    public class NCMBException : Exception
    {
        /// <summary>
        /// Unlike the SDK's exception, which carries an ErrorCode and ErrorMessage from the
        /// service, this one holds only the message and inner exception of the file or JSON error
        /// that caused it.
        /// </summary>
        public NCMBException(Exception inner) : base(inner.Message, inner) { }
    }

    // The component of the NCMBSettings prefab that the game instantiates at start (keys are not needed here).
    public class NCMBSettings : MonoBehaviour { }

    public class NCMBObject
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public string ClassName { get; }
        public string ObjectId { get; internal set; }
        public DateTime? CreateDate { get; internal set; }

        public NCMBObject(string className) { ClassName = className; }

        public object this[string key]
        {
            get => fields.TryGetValue(key, out var v) ? v : throw new NCMBException(new KeyNotFoundException("no field " + key));
            set => fields[key] = value;
        }

        public bool ContainsKey(string key) => fields.ContainsKey(key);

        // Adds the object to its class in the file (or rewrites it there, once it has an ObjectId).
        public void SaveAsync(NCMBCallback callback = null)
        {
            NCMBException error = null;
            try
            {
                var root = Store.load();
                var list = root[ClassName] as JsonArray ?? (JsonArray)(root[ClassName] = new JsonArray());
                var row = new JsonObject();
                if (ObjectId == null)
                {
                    // Here the id and create date are made on this machine, from the first 16 hex
                    // digits of a new GUID and the local UTC clock, whereas the SDK takes both
                    // from the service's reply.
                    ObjectId = Guid.NewGuid().ToString("N").Substring(0, 16);
                    CreateDate = DateTime.UtcNow;
                    list.Add(row);
                }
                else
                {
                    var old = list.FirstOrDefault(r => (string)r["objectId"] == ObjectId);
                    if (old == null) list.Add(row); else list[list.IndexOf(old)] = row;
                }
                row["objectId"] = ObjectId;
                row["createDate"] = CreateDate?.ToString("o");
                foreach (var f in fields) row[f.Key] = JsonSerializer.SerializeToNode(f.Value);
                Store.save(root);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                error = new NCMBException(e);
            }
            callback?.Invoke(error);
        }

        internal static NCMBObject fromRow(string className, JsonObject row)
        {
            var obj = new NCMBObject(className) { ObjectId = (string)row["objectId"] };
            if (DateTime.TryParse((string)row["createDate"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)) obj.CreateDate = date;
            foreach (var f in row)
            {
                if (f.Key != "objectId" && f.Key != "createDate") obj.fields[f.Key] = Store.valueOf(f.Value);
            }
            return obj;
        }
    }

    static class Store
    {
        static string path => Path.Combine(Application.persistentDataPath, "NCMB.json");

        public static JsonObject load() => File.Exists(path) ? (JsonObject)JsonNode.Parse(File.ReadAllText(path)) : new JsonObject();

        public static void save(JsonObject root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, root.ToJsonString());
        }

        public static object valueOf(JsonNode node)
        {
            if (!(node is JsonValue)) return node?.ToJsonString();
            var e = node.GetValue<JsonElement>();
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out var l)) return l;
                    return e.GetDouble();
                default: return e.ToString();
            }
        }
    }
}
