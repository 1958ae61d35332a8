// The values the Opening, Ending and Tutorial scenes set before Awake (rows of Scenes.table).
// Labels show Message_Message ids of issue 8's range (180-199).
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Story
    {
        public static void opening(GameObject go) => story(go, 180);

        public static void ending(GameObject go)
        {
            Scenes.set(go, "GUIOpening", "IsEnding", true);
            story(go, 182);
            text(go, "TheEnd", 183);
            text(go, "TitleText", 184);
            foreach (var path in new[] { "TheEnd", "TitleText" })   // faded in by the code
                go.transform.Find(path).GetComponent<Text>().color = new Color(1, 1, 1, 0);
        }

        public static void tutorialGame(GameObject go)
        {
            Scenes.set(go, "GameManager", "Mode", "Tutorial");
            prefabs(go, "GameManager", "PlayerPrefab=Player", "Key=ExitKey", "TreasureBoxPrefab=TreasureBox", "TBox", "Lighting", "PetIcon", "DamageNumber", "HitEffect=Effects/HitEffect", "Shadow", "Warning", "Arrow",
                "DieEffect", "Coin", "Weapon", "Portion", "Heal", "Orb");
            Scenes.set(go.transform.Find("Camera/Filter").gameObject, "Filter", "Materials", new[] { new Material() });   // the camera's filter
        }

        public static void hud(GameObject go)
        {
            children<Image>(go, "HUDContoller", "MP", 5);
            nest(go, "ItemText", "ItemInfo");                 // the code shows/hides the label's parent
            nest(go, "BulletTimeGauge", "BulletTimeFrame");
            inventory(go);
        }

        // The pause menu: its own canvas (the HUD hides itself while it is open), eight equipment slots, the item
        // slot of its list, and the buttons' wiring of the scene (slot -> GuiItem.onClicked, exit -> HUD.onInventoryExit).
        static void inventory(GameObject hud)
        {
            var inv = hud.transform.Find("Inventory").gameObject;
            inv.transform.SetParent(null, false);
            var slot = (GameObject)Resources.Load("GUI/ItemSlot", typeof(GameObject));
            clicks(slot);
            var item = Scenes.type("GuiItem");
            var list = (System.Collections.IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(item));
            for (int i = 0; i < 8; i++)
            {
                var s = (GameObject)Object.Instantiate(slot, inv.transform);
                s.name = "Equipment" + i;
                list.Add(s.GetComponent(item));
            }
            Scenes.set(inv, "GuiInventory", "Equipment", list);
            prefabs(inv.transform.Find("ItemInfoWindow").gameObject, "GUIItemInfoWindow", "ItemInfo");
            Object.Destroy(inv.transform.Find("ItemData").gameObject);   // the list's slot is the prefab
            Scenes.set(inv, "GuiInventory", "ItemData", slot.GetComponent(item));
            inv.transform.Find("ExitButton").GetComponent<Button>().onClick.AddPersistentListener(hud.GetComponent(Scenes.type("HUDContoller")), "onInventoryExit");
        }

        // Button.onClick -> GuiItem.onClicked on the item slot (the slot prefab's wiring).
        static void clicks(GameObject slot) => slot.GetComponent<Button>().onClick.AddPersistentListener(slot.GetComponent(Scenes.type("GuiItem")), "onClicked");

        // The sound effects by SEType (blank clips).
        public static void sounds(GameObject go)
        {
            var work = Scenes.type("SEManager").GetNestedType("SEWork");
            var a = System.Array.CreateInstance(work, 17);
            for (int i = 0; i < a.Length; i++) a.SetValue(System.Activator.CreateInstance(work), i);
            Scenes.set(go, "SEManager", "AudioResources", a);
            Scenes.set(go, "SEManager", "Resource", Resources.Load("Sounds/SE"));
        }

        // Moves child `name` of `go` into a new child `parent` (a panel of the scene's layout).
        static void nest(GameObject go, string name, string parent)
        {
            var p = new GameObject(parent);
            p.transform.SetParent(go.transform, false);
            go.transform.Find(name).SetParent(p.transform, false);
        }

        public static void tutorial(GameObject go)
        {
            prefabs(go, "GUITutorial", "Slime=Enemies/EnemySlime");
            // the tutorial points at the HUD's pause button and the pause menu's list, slots and buttons
            var hud = Object.FindObjectOfType(Scenes.type("HUDContoller")) as Component;
            var inv = Engine.roots().First(r => r.name == "Inventory").GetComponent(Scenes.type("GuiInventory"));
            Component field(Component c, string name) => (Component)c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
            Object.Destroy(go.transform.Find("ButtonPause").gameObject);
            Object.Destroy(go.transform.Find("EquipmentParent").gameObject);
            Scenes.set(go, "GUITutorial", "ButtonPause", field(hud, "PauseButton"));
            Scenes.set(go, "GUITutorial", "EquipmentParent", field(inv, "ScrollViewContent"));
            var slots = (System.Collections.IList)inv.GetType().GetField("Equipment", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inv);
            Scenes.set(go, "GUITutorial", "EquipmentButtons", slots.Cast<Component>().Select(c => c.GetComponent<Button>()).ToArray());
            Scenes.set(go, "GUITutorial", "InventoryButtons", new[] { "ExitButton", "TrushBoxButton", "LockButton" }.Select(n => (Button)field(inv, n)).ToArray());
        }

        // The tutorial room's exit, eight blocks above the start (the key opens it).
        public static void exit(GameObject go)
        {
            go.transform.position = new Vector3(0, 128, 0);
            var sprite = go.transform.Find("Sprite").gameObject;
            Scenes.set(sprite, "SpriteAnimation", "Sprites", new[] { new Sprite() });
        }

        // Fields that a scene holds as prefabs (templates outside the scene): "Field" = the template of the field's class,
        // "Field=Path" = Resources/Path (a data file, or the template of the class the last segment names).
        static void prefabs(GameObject go, string typeName, params string[] members)
        {
            var t = Scenes.type(typeName);
            foreach (var m in members)
            {
                var (name, path) = m.Contains('=') ? (m.Split('=')[0], m.Split('=')[1]) : (m, null);
                var f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var target = go.GetComponent(t);
                if (f.GetValue(target) is Object old && old != null) Object.Destroy(old is Component c ? c.gameObject : old);
                f.SetValue(target, Resources.Load(path ?? f.FieldType.Name, f.FieldType));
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
            Scenes.set(go, typeName, member, a);
        }

        static void story(GameObject go, int message)
        {
            var filter = go.transform.Find("Filter").gameObject;   // the letterbox filter: one material
            Scenes.set(filter, "Filter", "MaterialIndex", 0);
            Scenes.set(filter, "Filter", "Materials", new[] { new Material() });
            text(go, "Message", message);
            text(go, "SkipText", 181);
        }

        // An AppText on the Text at `path` under `go`: the label shows Message_Message `id`.
        static void text(GameObject go, string path, int id)
        {
            var label = go.transform.Find(path).gameObject;
            label.AddComponent(Scenes.type("AppText"));
            Scenes.set(label, "AppText", "Category", "Message");
            Scenes.set(label, "AppText", "MessageID", id);
            Scenes.set(label, "AppText", "CheckUpdate", true);
        }
    }
}
