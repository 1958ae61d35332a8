// The scene table: what each scene that the code loads holds at its root (Unity scenes are not here).
// Component types are found by name in Assembly-CSharp, so the table compiles while a class is out of the build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // One root object of a scene: its name, its components (class names), values the scene sets before Awake.
        public record Root(string name, string[] types, Action<GameObject> setup = null);

        static Root root(string name, params string[] types) => new Root(name, types.Length == 0 ? new[] { name } : types);

        public static readonly Dictionary<string, Root[]> table = new Dictionary<string, Root[]>
        {
            ["Title"] = new[] { root("GUITitle") with { setup = g => { title(g); configPanel(g); } }, root("AppInput"), root("HeavyProcess") },
            ["Loading"] = new[] { root("LoadingManager") },
            ["FatalError"] = new[] { new Root("FatalErrorHandler", new[] { "FatalErrorHandler" }, g => label(g, "MessageBox/ButtonOK/Text", 109)) },
            ["MainScene"] = new[] { root("GameManager") with { setup = gameManager }, new Root("HUD", new[] { "HUDContoller" }, hud), root("AppInput"),
                root("EnemyManager"), root("FadeManager"), root("SEManager") with { setup = g => filled(g, "SEManager", "AudioResources", 17) },
                root("BgmManager"), root("CollisionSystem"), root("DebugManager"), root("TouchEventHandler") },
            ["Opening"] = new[] { new Root("GUIOpening", new[] { "GUIOpening" }, Story.opening), root("AppInput") },
            ["Tutorial"] = new[] {
                new Root("GameManager", new[] { "GameManager" }, g => { set(g, "GameManager", "Mode", "Tutorial"); Story.camera(g);
                    prefabs(g, "GameManager", "PlayerPrefab=Player", "TreasureBoxPrefab=TreasureBox", "Key=ExitKey", "DamageNumber", "HitEffect=Effects/HitEffect",
                        "Shadow", "Warning", "Arrow", "DieEffect", "Lighting", "Coin", "Weapon", "Portion", "Heal", "Orb", "TBox", "PetIcon"); }),
                new Root("HUD", new[] { "HUDContoller" }, g => table["MainScene"].First(r => r.name == "HUD").setup(g)),
                new Root("GUITutorial", new[] { "GUITutorial", "TutorialSetup" }, g => { prefabs(g, "GUITutorial", "Slime=Enemies/EnemySlime"); Story.tutorial(g); }),
                root("AppInput"), root("EnemyManager"), root("FadeManager"), new Root("SEManager", new[] { "SEManager" }, g => filled(g, "SEManager", "AudioResources", 17)),
                root("BgmManager"), root("CollisionSystem"), new Root("Exit", new[] { "Exit" }, Story.exit) },
            ["Ending"] = new[] { new Root("GUIOpening", new[] { "GUIOpening" }, Story.ending), root("AppInput") },
            ["Base"] = Village.scene(),
            ["Farm"] = Farm.scene(),
            ["Arena"] = Arena.scene(),
            ["EnemyLibrary"] = new[] { new Root("GUIEnemyLibrary", new[] { "GUIEnemyLibrary" }, Village.enemyLibrary), root("AppInput") },
            ["CaveBoss"] = bossScene("EnemyAttackerKing", "CaveBoss", "MainScenario01_Forest"),
            ["ForestBoss"] = bossScene("EnemyForestBoss", "ForestBoss", "MainScenario02_Swamp"),
            ["SwampBoss"] = bossScene("EnemyGhostKing", "MarbleBoss", "MainScenario03_Ruin"),
            ["RuinBoss"] = bossScene("EnemyBall", "MaskarianBoss", "MainScenario04_Sea"),
            ["SeaBoss"] = bossScene("EnemySquid", "MysteryBoss", "MainScenario05_Volcano"),
            ["VolcanoBoss"] = bossScene("EnemyDragon", "DarkOneBoss", "MainScenario06_Castle"),
            ["CastleBoss"] = bossScene("EnemyQueen", "ColossBoss", "MainSenarioEnd"),
            ["IceCaveBoss"] = bossScene("EnemyIce", "SandBossManiac", "MainScenario07_IceCave"),
            ["SanctuaryBoss"] = bossScene("EnemyOldGodA", "SanctuaryBoss", "MainScenario08_Sanctuary"),
        };

        // The Title scene (GUITitle's children are named after its fields): the layout the code assumes, the language
        // options, and the labels' message ids (Message_Message) on AppText.
        static void title(GameObject g)
        {
            Transform at(string path) => g.transform.Find(path);
            at("Language").SetParent(at("LanguageObj"));
            at("ExitConfig").SetParent(at("Config"));
            at("RankingButton").gameObject.SetActive(false);     // GUITitle hides it and never shows it
            replace(g, "ExitNotice", at("MBNotice/ButtonOK").GetComponent<UnityEngine.UI.Button>());
            replace(g, "NoticeButtonText", label(g, "NoticeButton/Text", 0));
            at("LanguageObj/Language").GetComponent<UnityEngine.UI.Dropdown>().options =
                new List<UnityEngine.UI.Dropdown.OptionData> { new("日本語"), new("English") };
            foreach (var (path, id) in new[] {
                ("StartButton/Text", 98), ("NewGameButton/Text", 99), ("RankingButton/Text", 100), ("ButtonPrivacyPolicy/Text", 101),
                ("ConfigButton/Text", 103), ("PrivacyPolicy/Message", 104), ("NameInputText", 105),
                ("Submit/Text", 106), ("MBSuspend/Message", 110), ("MBNotice/Message", 111), ("MBNotice/ButtonOK/Text", 113),
                ("Config/ExitConfig/Text", 113), ("CloudSaveButton/Text", 124), ("MBSaveDataBroken", 125) })
                label(g, path, id);
            foreach (var box in new[] { "PrivacyPolicy", "NameConfirm", "MBSuspend", "CloudSave", "MessageBox" })
            {
                label(g, box + "/ButtonYes/Text", 107);
                label(g, box + "/ButtonNo/Text", 108);
            }
            foreach (var box in new[] { "Ranking", "CloudSave", "MessageBox" }) label(g, box + "/ButtonOK/Text", 109);
        }

        // A label at `path` whose text is message `id` of Message_Message in the current language (AppText on a Text);
        // id 0: a plain Text. A missing last segment (a button's "Text") is made here, as the scene held it.
        static UnityEngine.UI.Text label(GameObject root, string path, int id)
        {
            var at = root.transform.Find(path);
            if (at == null)
            {
                int slash = path.LastIndexOf('/');
                at = new GameObject(path.Substring(slash + 1)).transform;
                at.SetParent(root.transform.Find(path.Substring(0, slash)));
            }
            var go = at.gameObject;
            var text = go.GetComponent<UnityEngine.UI.Text>() ?? go.AddComponent<UnityEngine.UI.Text>();
            if (id == 0) return text;
            if (type("AppText") is not Type t) { report("host: no class AppText"); return text; }
            go.AddComponent(t);
            set(go, "AppText", "Category", "Message");
            set(go, "AppText", "MessageID", id);
            set(go, "AppText", "CheckUpdate", true);
            return text;
        }

        // The root's field `field` refers to `to` (an object elsewhere in the scene) instead of its default child.
        static void replace(GameObject root, string field, Component to)
        {
            var t = type(root.name);
            var f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            var owner = root.GetComponent(t);
            if (f.GetValue(owner) is Component old) UnityEngine.Object.DestroyImmediate(old.gameObject);
            f.SetValue(owner, to);
        }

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

        // MainScene's GameManager (Mode Normal): its prefabs; no TempParent, so a floor's objects live under the stage.
        // The camera's screen filter has its materials (Filter.Materials[StageProfile.FilterIndex]).
        static void gameManager(GameObject g)
        {
            prefabs(g, "GameManager", "StagePrefab=Stages/Stage", "PlayerPrefab=Player",
                "TreasureBoxPrefab=TreasureBox", "Key=ExitKey", "EliteStar=Elite/Star", "DamageNumber", "HitEffect=Effects/HitEffect", "Shadow", "Warning", "Arrow",
                "DieEffect", "Lighting", "Coin", "Weapon", "Portion", "Heal", "Orb", "TBox", "PetIcon", "TempParent=");
            filled(g.transform.Find("Camera/Filter").gameObject, "Filter", "Materials", 1);
        }

        // MainScene's HUD (HUDContoller's children are named after its fields) inside a Canvas that also holds the panels
        // the HUD shows while it hides itself (result, inventory, shop, map, continue); the battle log, coins and bag count.
        static void hud(GameObject g)
        {
            children<UnityEngine.UI.Image>(g, "HUDContoller", "MP", 5);
            into(g, "ItemTextFrame", "ItemText"); into(g, "BulletTimeGaugeFrame", "BulletTimeGauge"); into(g, "MBReviewFrame", "MBReview");
            into(g, "BossLifeBar", "BossLifeBarUpper", "BossLifeBarUnder", "BossLifeBarText");
            g.transform.Find("MBReviewFrame").gameObject.SetActive(false);
            UnityEngine.Object.DestroyImmediate(g.transform.Find("Shop").gameObject);   // built afresh: its windows lie deeper than defaults reach
            var shopPanel = Engine.buildRoot("Shop", new[] { type("GUIShop") }, x => x.transform.SetParent(g.transform, false));
            shopPanel.SetActive(false);
            set(g, "HUDContoller", "Shop", shopPanel.GetComponent(type("GUIShop")));
            canvas(g, "Canvas", "Result", "Inventory", "Shop", "Map", "MBContinuePanel");
            into(g, "../MBContinuePanel", "MBContinue", "MBContinueFail");
            var log = part(g, "BattleLog", "GUIBattleLog");
            for (int i = 0; i < 3; i++) part(part(log, "Line" + i), "Text", "Text");
            labelled(part(g, "Coins", "GUIPlayerCoin"), "GUIPlayerCoin", "Text");
            labelled(part(g, "Bag", "GUIInventoryCapacity"), "GUIInventoryCapacity", "Capacity");
            var canvasRoot = g.transform.parent.gameObject;
            var map = canvasRoot.transform.Find("Map").gameObject;   // room images per RoomType, connectors, icons per IconData.Type
            filled(map, "GUIMap", "MapImages", 4); filled(map, "GUIMap", "MapConnectors", 2); filled(map, "GUIMap", "MapIcons", 12);
            label(canvasRoot, "MBContinuePanel/MBContinue/ButtonYes/Text", 0);   // HUDContoller writes it (System2 49/50)
            label(canvasRoot, "MBContinuePanel/MBContinue/ButtonNo/Text", 241);
            label(canvasRoot, "MBContinuePanel/MBContinue/Message", 240);
            foreach (var (button, id) in new[] { ("VillageButton", 242), ("ButtonRetry", 243), ("WorldMapButton", 244), ("ButtonRegister", 245), ("ButtonLeaderboard", 246) })
                label(canvasRoot, "Result/" + button + "/Text", id);
            onClick(g, "HUDContoller", "MBContinue.ButtonYes", "onContinueClicked");
            onClick(g, "HUDContoller", "MBContinue.ButtonNo", "onGiveupClicked");
            inventory(canvasRoot.transform.Find("Inventory").gameObject, g.GetComponent(type("HUDContoller")));
            var shop = canvasRoot.transform.Find("Shop").gameObject;   // the dungeon shop: the village shop's layout
            var item = shop.transform.Find("Item").gameObject;
            item.SetActive(false);
            (item.GetComponent<UnityEngine.UI.Button>() ?? item.AddComponent<UnityEngine.UI.Button>()).onClick.AddPersistentListener(item.GetComponent(type("GuiItem")), "onClicked");
            into(shop, "StoreWindow", "Store"); into(shop, "InventoryWindow", "Player", "SellAllButton");
            into(shop, "BuyWindow", "BuyText", "BuyMessage"); into(shop, "SellWindow", "SellText"); into(shop, "SellAllWindow", "SellAllText");
            onClick(g, "HUDContoller", "Shop.ExitButton", "onShopExit");
        }

        // The pause menu (GuiInventory `bag`, the dungeon's beside the HUD, the village's in BaseManager; its exit calls owner.onInventoryExit):
        // equipment slots, item slot, exit; its trash, lock and sort buttons.
        static void inventory(GameObject bag, Component owner)
        {
            Story.inventory(bag, owner);
            bag.transform.Find("MaterialInfo").gameObject.SetActive(false);   // the materials' line, only cloned
            onClick(bag, "GuiInventory", "TrushBoxButton", "onTrushBoxClicked");
            onClick(bag, "GuiInventory", "LockButton", "onLockButtonClicked");
            var sorts = new List<UnityEngine.UI.Button>();   // SortMode Power, Rarity, Newest
            foreach (var n in new[] { "SortPower", "SortRarity", "SortNewest" }) sorts.Add(part(bag, n).AddComponent<UnityEngine.UI.Button>());
            set(bag, "GuiInventory", "SelectionButtons", sorts);
            foreach (var (button, id) in new[] { ("ExitButton", 200), ("TrushBoxButton", 213), ("LockButton", 247), ("SortPower", 248), ("SortRarity", 249), ("SortNewest", 250) })
                label(bag, button + "/Text", id);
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

        // A button's On Click () list in the scene: the Button at `path` (fields from the component `typeName` on go,
        // e.g. "MBContinue.ButtonYes") calls the public method `method` of that component.
        static void onClick(GameObject go, string typeName, string path, string method)
        {
            var c = go.GetComponent(type(typeName));
            object v = c;
            foreach (var n in path.Split('.'))
                v = v?.GetType().GetField(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(v);
            var m = type(typeName).GetMethod(method, Type.EmptyTypes);
            if (!(v is UnityEngine.UI.Button b) || m == null) { report($"host: no button {typeName}.{path} or method {method}"); return; }
            b.onClick.AddListener(() => m.Invoke(c, null));
        }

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
