// The scene table: what each scene that the code loads holds at its root (Unity scenes are not here).
// Component types are found by name in Assembly-CSharp, so the table compiles while a class is out of the build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        // One root object of a scene: its name, its components (class names), values the scene sets before Awake.
        public record Root(string name, string[] types, Action<GameObject> setup = null);

        static Root root(string name, params string[] types) => new Root(name, types.Length == 0 ? new[] { name } : types);

        public static readonly Dictionary<string, Root[]> table = new Dictionary<string, Root[]>
        {
            ["Title"] = new[] { root("GUITitle") with { setup = configPanel }, root("AppInput"), root("HeavyProcess") },
            ["Loading"] = new[] { root("LoadingManager") },
            ["FatalError"] = new[] { root("FatalErrorHandler") },
            ["MainScene"] = new[] {
                new Root("GameManager", new[] { "GameManager" }, g => prefabs(g, "GameManager", "StagePrefab=Stages/Stage", "PlayerPrefab=Player",
                    "TreasureBoxPrefab=TreasureBox", "Key=ExitKey", "EliteStar=Elite/Star", "DamageNumber", "HitEffect", "Shadow", "Warning", "Arrow",
                    "DieEffect", "Lighting", "Coin", "Weapon", "Portion", "Heal", "Orb", "TBox", "PetIcon", "TempParent=")),
                new Root("HUD", new[] { "HUDContoller" }, g => { children<UnityEngine.UI.Image>(g, "HUDContoller", "MP", 5);
                    into(g, "ItemTextFrame", "ItemText"); into(g, "BulletTimeGaugeFrame", "BulletTimeGauge"); into(g, "MBReviewFrame", "MBReview");
                    into(g, "BossLifeBar", "BossLifeBarUpper", "BossLifeBarUnder", "BossLifeBarText"); g.transform.Find("MBReviewFrame").gameObject.SetActive(false);
                    canvas(g, "Canvas", "Result", "Inventory", "Shop", "Map", "MBContinuePanel"); into(g, "../MBContinuePanel", "MBContinue", "MBContinueFail");
                    var log = part(g, "BattleLog", "GUIBattleLog"); for (int i = 0; i < 3; i++) part(part(log, "Line" + i), "Text", "Text");
                    labelled(part(g, "Coins", "GUIPlayerCoin"), "GUIPlayerCoin", "Text"); labelled(part(g, "Bag", "GUIInventoryCapacity"), "GUIInventoryCapacity", "Capacity"); }),
                root("AppInput"), root("EnemyManager"), root("FadeManager"), new Root("SEManager", new[] { "SEManager" }, g => filled(g, "SEManager", "AudioResources", 17)), root("BgmManager"), root("CollisionSystem"),
                root("DebugManager") },
        };

        // GUITitle's Config panel holds the config screen (the GUIConfig prefab, Resources/GUIConfig.json), shown with it.
        static void configPanel(GameObject title) =>
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GUIConfig"), title.transform.Find("Config")).name = "GUIConfig";

        // The project's script execution order (Unity keeps it in the project settings): lower runs first, others 0.
        // SystemManager loads the saves in its Start, which the scenes' Start reads.
        public static readonly Dictionary<string, int> executionOrder = new Dictionary<string, int>
        {
            ["SystemManager"] = -100,
        };

        public static void setExecutionOrder()
        {
            Engine.executionOrder.Clear();
            foreach (var (name, n) in executionOrder)
                if (type(name) is Type t) Engine.executionOrder[t] = n;
        }

        // Where the table's complaints go (a missing class or scene); the session also returns them from run().
        public static Action<string> report = Console.Error.WriteLine;

        static Dictionary<string, Type> types;

        public static Assembly game => Assembly.Load("Assembly-CSharp");

        // A class of the game by its name ("GUITitle") or full name ("app.GUITitle"); null when it is out of the build.
        public static Type type(string name)
        {
            if (types == null)
            {
                types = new Dictionary<string, Type>();
                foreach (var t in game.GetTypes())
                {
                    types.TryAdd(t.FullName, t);
                    types.TryAdd(t.Name, t);
                }
            }
            return types.TryGetValue(name, out var found) ? found : null;
        }

        // Sets a field or property (static when `go` has no such component) of the game's class `typeName`.
        public static void set(GameObject go, string typeName, string member, object value)
        {
            var t = type(typeName);
            if (t == null) { report($"host: no class {typeName}"); return; }
            object target = go.transform.GetComponents<Component>().FirstOrDefault(t.IsInstanceOfType);
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            var f = t.GetField(member, all);
            var p = t.GetProperty(member, all);
            var mt = f?.FieldType ?? p?.PropertyType;
            if (mt == null) { report($"host: no member {typeName}.{member}"); return; }
            if (mt.IsEnum && value is string s) value = Enum.Parse(mt, s);
            if (f != null) f.SetValue(target, value); else p.SetValue(target, value);
        }

        // Fields that a scene holds as prefabs (templates outside the scene): "Field" = the template of the field's class,
        // "Field=Path" = Resources/Path (a data file, or the template of the class the last segment names), "Field=" = none.
        static void prefabs(GameObject go, string typeName, params string[] members)
        {
            var t = type(typeName);
            foreach (var m in members)
            {
                var (name, path) = m.Contains('=') ? (m.Split('=')[0], m.Split('=')[1]) : (m, null);
                var f = t?.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f == null) { report($"host: no member {typeName}.{name}"); continue; }
                var target = go.GetComponent(t);
                if (f.GetValue(target) is UnityEngine.Object old && old != null)
                    UnityEngine.Object.Destroy(old is Component c ? c.gameObject : old);
                var want = f.FieldType == typeof(GameObject) ? typeof(GameObject) : f.FieldType;
                f.SetValue(target, path == "" ? null : Resources.Load(path ?? f.FieldType.Name, want));
            }
        }

        // An array field of `n` children named after it (Field0, Field1 ...) holding a T each.
        static void children<T>(GameObject go, string typeName, string member, int n) where T : Component
        {
            var a = new T[n];
            for (int i = 0; i < n; i++)
            {
                var c = new GameObject(member + i);
                c.transform.SetParent(go.transform, false);
                a[i] = c.AddComponent<T>();
            }
            set(go, typeName, member, a);
        }

        // An array field of `n` fresh elements (a [Serializable] class with its initialisers), e.g. one per value of an enum.
        static void filled(GameObject go, string typeName, string member, int n)
        {
            var f = type(typeName)?.GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f == null) { report($"host: no member {typeName}.{member}"); return; }
            var a = Array.CreateInstance(f.FieldType.GetElementType(), n);
            for (int i = 0; i < n; i++) a.SetValue(Activator.CreateInstance(f.FieldType.GetElementType()), i);
            f.SetValue(go.GetComponent(type(typeName)), a);
        }

        // Children of `go` that the scene keeps inside another object: `parent` (a child of go, made when missing; a
        // path such as "../Panel" climbs first). Code shows/hides such groups through `X.transform.parent` or the parent.
        static void into(GameObject go, string parent, params string[] names)
        {
            var t = go.transform;
            var path = parent;
            while (path.StartsWith("../")) { t = t.parent; path = path.Substring(3); }
            var p = t.Find(path);
            if (p == null) { p = new GameObject(path).transform; p.SetParent(t, false); }
            foreach (var n in names)
            {
                var c = go.transform.Find(n);
                if (c == null) { report($"host: {go.name} has no child {n}"); continue; }
                c.SetParent(p, false);
            }
        }

        // A new child `name` of `go` holding the components `types` (classes of the game or UnityEngine.UI).
        static GameObject part(GameObject go, string name, params string[] types)
        {
            var c = new GameObject(name);
            c.transform.SetParent(go.transform, false);
            foreach (var t in types) c.AddComponent(type(t) ?? typeof(UnityEngine.UI.Text).Assembly.GetType("UnityEngine.UI." + t));
            return c;
        }

        // The Text field `member` of the component `typeName` on `go`: a child "Text" holding it.
        static void labelled(GameObject go, string typeName, string member) => set(go, typeName, member, part(go, "Text", "Text").GetComponent<UnityEngine.UI.Text>());

        // The root goes inside a new root `name` (a UI canvas), and its children `names` beside it: panels that stay
        // when the root hides itself (a HUD hidden while its result screen shows).
        static void canvas(GameObject go, string name, params string[] names)
        {
            var root = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            foreach (var n in names)
            {
                var c = go.transform.Find(n);
                if (c == null) { report($"host: {go.name} has no child {n}"); continue; }
                c.SetParent(root.transform, false);
            }
        }

        // Engine.sceneLoader: builds the roots of scene `name`.
        public static void load(string name)
        {
            if (!table.TryGetValue(name, out var roots))
            {
                report($"host: scene {name} is not in the host's table");
                return;
            }
            foreach (var r in roots)
            {
                var missing = r.types.Where(n => type(n) == null).ToList();
                if (missing.Count > 0)
                {
                    report($"host: scene {name}: root {r.name} skipped, class {string.Join(", ", missing)} is out of the build");
                    continue;
                }
                Engine.buildRoot(r.name, r.types.Select(type).ToArray(), r.setup);
            }
        }
    }
}
