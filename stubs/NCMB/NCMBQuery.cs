// Stand-in for NCMB.NCMBQuery<T> (NIFCLOUD mobile backend SDK): filters, orders and limits the objects of one
// class in the local file (see NCMBObject.cs). "createDate" orders by the time an object was first saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NCMB
{
    public class NCMBQuery<T> where T : NCMBObject
    {
        readonly string className;
        readonly List<(string key, object value)> equals = new List<(string, object)>();
        readonly List<(string key, bool descending)> orders = new List<(string, bool)>();

        public int Limit { get; set; } = 100;

        public NCMBQuery(string className) { this.className = className; }

        public NCMBQuery<T> WhereEqualTo(string key, object value) { equals.Add((key, value)); return this; }
        public NCMBQuery<T> OrderByAscending(string key) { orders.Clear(); orders.Add((key, false)); return this; }
        public NCMBQuery<T> OrderByDescending(string key) { orders.Clear(); orders.Add((key, true)); return this; }

        public void FindAsync(NCMBQueryCallback<T> callback)
        {
            List<T> found;
            try { found = matches().Take(Limit).Cast<T>().ToList(); }
            catch (Exception e) when (e is IOException || e is JsonException) { callback(null, new NCMBException(e)); return; }
            callback(found, null);
        }

        IEnumerable<NCMBObject> matches()
        {
            var rows = (Store.load()[className] as JsonArray ?? new JsonArray()).Select(r => NCMBObject.fromRow(className, (JsonObject)r));
            // A condition on objectId or createDate never matches here, since fromRow keeps those
            // two out of the fields, whereas the service can filter on them.
            var list = rows.Where(o => equals.All(w => o.ContainsKey(w.key) && same(o[w.key], w.value)));
            return list.OrderBy(o => o, Comparer<NCMBObject>.Create((a, b) =>   // stable: equal keys keep the file's order
            {
                foreach (var (key, descending) in orders)
                {
                    int c = compare(valueOf(a, key), valueOf(b, key));
                    if (c != 0) return descending ? -c : c;
                }
                return 0;
            }));
        }

        static object valueOf(NCMBObject o, string key) => key == "createDate" ? o.CreateDate : o.ContainsKey(key) ? o[key] : null;

        static bool isNumber(object v) => v is int || v is long || v is float || v is double || v is short || v is byte || v is decimal;

        static bool same(object a, object b) => isNumber(a) && isNumber(b) ? Convert.ToDouble(a) == Convert.ToDouble(b) : Equals(a, b);

        static int compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (isNumber(a) && isNumber(b)) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }
}
