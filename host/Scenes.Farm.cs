// The pet farm (Farm scene): FarmController and its screens, as the scene would hold them (Unity scenes are not here).
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The farm's parts, apart from the other scenes' helpers.
        static class Farm
        {
            // The player starts at (232, -57) (GameManager, Mode Farm); the farmer stands 64 units left of it, the way back 64 right.
            internal static Root[] scene() => new[]
            {
                new Root("GameManager", new[] { "GameManager" }, g =>
                {
                    set(g, "GameManager", "Mode", "Farm");
                    Story.camera(g);
                    prefabs(g, "GameManager", clonedByGameManager);
                    floor(g, 4, 10, -4, 0);
                }),
                new Root("FarmController", new[] { "FarmController" }, farmController),
                new Root("GUIBaseHUD", new[] { "GUIBaseHUD" }, g => { set(g, "GUIBaseHUD", "HUDMode", "Farm"); prefabs(g, "GUIBaseHUD", "PetText=PetText"); }),
                root("ButtonInteractableManager"), root("AppInput"), root("BgmManager"), new Root("SEManager", new[] { "SEManager" }, g => filled(g, "SEManager", "AudioResources", 17)),
                root("FadeManager"), root("CollisionSystem"), root("EnemyManager"), root("TouchEventHandler"),
                new Root("GUIInteractableManager", new[] { "GUIInteractableManager" }, g => prefabs(g, "GUIInteractableManager", "Interactable")),
                new Root("ReturnToBase", new[] { "ButtonInteractable" }, g =>
                {
                    g.transform.position = new Vector3(232f + 64f, -57f, 0f);
                    set(g, "ButtonInteractable", "Type", "ReturnToBase");
                }),
            };

            // GameManager's prefabs (the player; drops, effects and markers it clones) in the farm and the arena.
            internal static readonly string[] clonedByGameManager = { "PlayerPrefab=Player", "DamageNumber", "HitEffect=Effects/HitEffect", "Shadow", "Warning", "Arrow",
                "DieEffect", "Lighting", "Coin", "Weapon", "Portion", "Heal", "Orb", "TBox", "PetIcon" };

            // GameManager's own map (the farm's field, the arena): floor cells x0..x1, y0..y1 (32 units a cell), where
            // the characters walk and the pets and enemies find safe places.
            internal static void floor(GameObject g, int x0, int x1, int y0, int y1)
            {
                var map = g.transform.Find("CustomAStar/BaseMap").GetComponent<UnityEngine.Tilemaps.Tilemap>();
                var tile = Resources.Load<UnityEngine.Tilemaps.TileBase>("Tiles/Floor");
                for (int x = x0; x <= x1; x++)
                    for (int y = y0; y <= y1; y++) map.SetTile(new Vector3Int(x, y, 0), tile);
            }

            static void farmController(GameObject g)
            {
                // Enemies: the pets' prefabs by EnemyCategory number, one for each kind the farm finds (MasterTable.PetCategories),
                // Enemies/Enemy<category> as a run takes it (GameManager.initCharacters).
                var pets = (IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type("Enemy")));
                for (int i = 0; i < 29; i++) pets.Add(null);                     // up to Bird (28)
                foreach (var c in (System.Array)type("MasterTable").GetProperty("PetCategories").GetValue(null))
                    pets[System.Convert.ToInt32(c)] = Resources.Load("Enemies/Enemy" + c, type("Enemy"));
                set(g, "FarmController", "Enemies", pets);

                var farmer = g.transform.Find("FarmerInteractable").gameObject;
                farmer.transform.position = new Vector3(232f - 64f, -57f, 0f);
                set(farmer, "ButtonInteractable", "Type", "PetFarm");
                var fc = g.GetComponent(type("FarmController"));
                var box = g.transform.Find("Farmer").gameObject;
                box.SetActive(false);
                Village.wire(box.transform.Find("ButtonYes").gameObject, fc, "enableShop");
                Village.wire(box.transform.Find("ButtonNo").gameObject, fc, "enablePetList");
                Village.wire(box.transform.Find("ButtonOK").gameObject, fc, "disableFarmar");

                var shop = Village.panel(g, "FarmController", "Shop", "GUIPetShop");
                shop.transform.Find("JoinMessageBox").gameObject.SetActive(false);
                foreach (var b in new[] { "MBoxError", "ButtonA/MessageBox", "ButtonB/MessageBox" }) closedByOK(shop, b);
                Village.wire(Village.piece(shop, "ExitButton", true, typeof(Button)), fc, "disableShop");

                var list = Village.panel(g, "FarmController", "PetList", "GUIPetSelect");
                prefabs(list, "GUIPetSelect", "Element=GUIPetSelectElement");
                closedByOK(list, "SkillMessageBox");
                list.transform.Find("BreakupMessageBox").gameObject.SetActive(false);
                Village.wire(Village.piece(list, "ExitButton", true, typeof(Button)), fc, "disablePetList");
                g.transform.Find("Inventory").gameObject.SetActive(false);

                foreach (var (path, id) in new[] {
                    ("Farmer/Message", 270), ("Farmer/ButtonYes/Text", 271), ("Farmer/ButtonNo/Text", 272), ("Farmer/ButtonOK/Text", 273),
                    ("Shop/Purchase/Text", 274), ("Shop/SearchCoin/Text", 275), ("Shop/FarmCapacityButton/Text", 276), ("Shop/ExitButton/Text", 273),
                    ("Shop/JoinMessageBox/Message", 277), ("Shop/JoinMessageBox/ButtonYes/Text", 107), ("Shop/JoinMessageBox/ButtonNo/Text", 108),
                    ("PetList/ExitButton/Text", 273),
                    ("PetList/BreakupMessageBox/Message", 278), ("PetList/BreakupMessageBox/ButtonYes/Text", 107),
                    ("PetList/BreakupMessageBox/ButtonNo/Text", 108) })
                    label(g, path, id);
                var element = (Component)type("GUIPetSelect").GetField("Element", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(list.GetComponent(type("GUIPetSelect")));
                label(element.gameObject, "BreakUp/Text", 279);
            }

            // A message box under `root` that starts hidden and that its OK button hides (the inspector's SetActive(false)).
            static void closedByOK(GameObject root, string path)
            {
                var box = root.transform.Find(path).gameObject;
                box.SetActive(false);
                box.transform.Find("ButtonOK").GetComponent<Button>().onClick.AddListener(() => box.SetActive(false));
                label(box, "ButtonOK/Text", 109);
            }
        }
    }
}
