// Values the Opening, Ending and Tutorial scenes set before Awake (used by their rows of Scenes.table).
// Labels show Message_Message ids 180-199.
using System.Collections;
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
            // The ending reuses GUIOpening and is told apart only by IsEnding, which must be set
            // before Awake like the rest.
            Scenes.set(go, "GUIOpening", "IsEnding", true);
            story(go, 182);
            text(go, "TheEnd", 183);
            text(go, "TitleText", 184);
            foreach (var path in new[] { "TheEnd", "TitleText" })   // faded in by the code
                go.transform.Find(path).GetComponent<Text>().color = new Color(1, 1, 1, 0);
        }

        static void story(GameObject go, int message)
        {
            var filter = go.transform.Find("Filter").gameObject;   // the letterbox filter: one material
            // 0 is the only valid index into the one-element Materials array set on the next line.
            Scenes.set(filter, "Filter", "MaterialIndex", 0);
            Scenes.set(filter, "Filter", "Materials", new[] { new Material() });
            text(go, "Message", message);
            // 181 is the skip hint, shared by the opening and the ending.
            text(go, "SkipText", 181);
        }

        // An AppText on the Text at `path` under `go`: the label shows Message_Message `id`.
        static void text(GameObject go, string path, int id)
        {
            // Transform.Find returns null for a missing path, so a renamed child throws here.
            var label = go.transform.Find(path).gameObject;
            label.AddComponent(Scenes.type("AppText"));
            Scenes.set(label, "AppText", "Category", "Message");
            Scenes.set(label, "AppText", "MessageID", id);
            Scenes.set(label, "AppText", "CheckUpdate", true);
        }

        // The camera's filter (GameCamera hands it the lighting texture): one material.
        public static void camera(GameObject gameManager) =>
            Scenes.set(gameManager.transform.Find("Camera/Filter").gameObject, "Filter", "Materials", new[] { new Material() });

        // The pause menu: eight equipment slots and the slot of its list (Resources/GUI/ItemSlot), and
        // the buttons' wiring of the scene: a slot -> GuiItem.onClicked, the exit button -> owner.onInventoryExit (HUDContoller, BaseManager).
        public static void inventory(GameObject inv, Component owner)
        {
            var item = Scenes.type("GuiItem");
            var slot = Resources.Load<GameObject>("GUI/ItemSlot");
            // Wired on the loaded prefab, before the eight copies below are made from it.
            slot.GetComponent<Button>().onClick.AddPersistentListener(slot.GetComponent(item), "onClicked");
            // The field wants a List of GuiItem, a type known here only by name, so the list is
            // built by reflection.
            var list = (IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(item));
            for (int i = 0; i < 8; i++)
            {
                var s = Object.Instantiate(slot, inv.transform);
                s.name = "Equipment" + i;
                list.Add(s.GetComponent(item));
            }
            Scenes.set(inv, "GuiInventory", "Equipment", list);
            // The scene's own ItemData goes and the prefab's GuiItem takes its place. Destroy only
            // takes effect at the end of the frame.
            Object.Destroy(inv.transform.Find("ItemData").gameObject);
            Scenes.set(inv, "GuiInventory", "ItemData", slot.GetComponent(item));
            var window = inv.transform.Find("ItemInfoWindow");   // its line is a prefab (GUIItemInfo)
            // Same swap as ItemData: the scene's line is dropped for the loaded GUIItemInfo
            // prefab.
            Object.Destroy(window.Find("ItemInfo").gameObject);
            Scenes.set(window.gameObject, "GUIItemInfoWindow", "ItemInfo", Resources.Load("GUIItemInfo", Scenes.type("GUIItemInfo")));
            inv.transform.Find("ExitButton").GetComponent<Button>().onClick.AddPersistentListener(owner, "onInventoryExit");
        }

        // GUITutorial points at the HUD's pause button and the pause menu's list, equipment slots and buttons.
        public static void tutorial(GameObject go)
        {
            // The HUD must already be in the scene. With none, hud is null and the next line
            // throws.
            var hud = (Component)Object.FindObjectOfType(Scenes.type("HUDContoller"));
            var inv = hud.transform.parent.Find("Inventory").GetComponent(Scenes.type("GuiInventory"));
            // Reads private instance fields only. A renamed field makes GetField return null and
            // the call throw.
            object field(Component c, string name) => c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
            // The tutorial's own placeholders go, and its fields are pointed at the HUD's and the
            // inventory's objects instead.
            Object.Destroy(go.transform.Find("ButtonPause").gameObject);
            Object.Destroy(go.transform.Find("EquipmentParent").gameObject);
            Scenes.set(go, "GUITutorial", "ButtonPause", field(hud, "PauseButton"));
            Scenes.set(go, "GUITutorial", "EquipmentParent", field(inv, "ScrollViewContent"));
            // After inventory() has run, this list holds the eight Equipment slots.
            Scenes.set(go, "GUITutorial", "EquipmentButtons", ((IList)field(inv, "Equipment")).Cast<Component>().Select(c => c.GetComponent<Button>()).ToArray());
            Scenes.set(go, "GUITutorial", "InventoryButtons", new[] { "ExitButton", "TrushBoxButton", "LockButton" }.Select(n => (Button)field(inv, n)).ToArray());
        }

        // The tutorial room's exit, eight blocks above the start (the key opens it).
        public static void exit(GameObject go)
        {
            go.transform.position = new Vector3(0, 128, 0);
            Scenes.set(go.transform.Find("Sprite").gameObject, "SpriteAnimation", "Sprites", new[] { new Sprite() });
        }
    }
}
