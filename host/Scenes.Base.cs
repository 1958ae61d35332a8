// The village (Base scene): what BaseManager and its screens hold, as the scene would (Unity scenes are not here).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The village's parts, apart from the other scenes' helpers.
        static class Village
        {
            // The player starts at (8.8, 22) and walks 2.2 units a frame; a spot answers within 48 (1.5 blocks).
            // Spots lie 96, 192 and 288 units away along the four arrows.
            internal static Root[] scene() => new[]
            {
                new Root("GameManager", new[] { "GameManager" }, g => { set(g, "GameManager", "Mode", "Base"); Story.camera(g);
                    prefabs(g, "GameManager", "PlayerPrefab=Player", "TreasureBoxPrefab=TreasureBox", "Key=ExitKey", "DamageNumber", "HitEffect=Effects/HitEffect",
                        "Shadow", "Warning", "Arrow", "DieEffect", "Lighting", "Coin", "Weapon", "Portion", "Heal", "Orb", "TBox", "PetIcon");
                    Farm.floor(g, -9, 9, -9, 9); }),   // the village's ground: a taken pet looks for safe places on it
                new Root("BaseManager", new[] { "BaseManager" }, baseManager),
                root("ButtonInteractableManager"), new Root("GUIBaseHUD", new[] { "GUIBaseHUD" }, baseHud), root("AppInput"), root("BgmManager"),
                new Root("SEManager", new[] { "SEManager" }, g => filled(g, "SEManager", "AudioResources", 17)),
                root("FadeManager"), root("CollisionSystem"), root("EnemyManager"), root("TouchEventHandler"),
                new Root("GUIInteractableManager", new[] { "GUIInteractableManager" }, g => prefabs(g, "GUIInteractableManager", "Interactable")),
                new Root("BaseTreasureBox", new[] { "BaseTreasureBox" }, g => { at(g, 0, 96); label(g, "MBox/Message", 224); label(g, "MBox/ButtonYes/Text", 107);
                    label(g, "MBox/ButtonNo/Text", 108); }),   // before the spots: its own Interactable
                new Root("Miner", new[] { "Miner" }, g => { at(g, 0, 288); into(g, "Message", "ButtonText"); label(g, "Message/Message", 223); label(g, "Message/ButtonNo/Text", 108); }),
                spot("Dungeon", 0, -96), spot("WeaponShop", 96, 0), spot("ExchangeShop", 192, 0), spot("VarietyStore", 288, 0),
                spot("Chestbox", -96, 0), spot("CustomizeShop", -192, 0), spot("EnemyLibrary", 0, -192), spot("TimeGate", 0, -288),
                spot("Farm", -96, -96), spot("Trainer", -288, 0), spot("Ending", 96, -96),
            };

            // A ButtonInteractable of the village (a shop's door, an NPC) of type `type`, (dx, dy) from the player's start.
            static Root spot(string type, float dx, float dy) => new Root(type, new[] { "ButtonInteractable" }, g =>
            {
                at(g, dx, dy);
                set(g, "ButtonInteractable", "Type", type);
            });

            // The HUD's attack buttons (a submit beside something to interact with).
            static void baseHud(GameObject g)
            {
                hide(g, "PetText");   // the farm's pet label, only cloned
                foreach (var b in new[] { "AttackA", "AttackB", "AttackX", "AttackY" })
                    wire(piece(g, b, true, typeof(Button)), g.GetComponent(type("GUIBaseHUD")), "on" + b);
            }

            // Places `g` (dx, dy) from the player's start.
            static void at(GameObject g, float dx, float dy) => g.transform.position = new Vector3(8.8f + dx, 22f + dy, 0f);

            static void baseManager(GameObject g)
            {
                var mine = g.transform.Find("Mine").gameObject;
                at(mine, 0, 192);
                into(mine, "Information", "InformationText");
                wire(piece(mine.transform.Find("Information").gameObject, "CloseButton", true, typeof(Button)), mine.GetComponent(type("Mine")), "onClose");

                var stageSelect = panel(g, "BaseManager", "StageSelect", "GUIStageSelect");
                set(stageSelect, "GUIStageSelect", "Buttons", Enumerable.Range(0, 10)
                    .Select(i => piece(stageSelect, "Stage" + i, true, typeof(Button), "GUIButtonStageSelect").GetComponent<Button>()).ToArray());
                var window = stageSelect.transform.Find("Window").gameObject;
                set(window, "GUIStageSelectWindow", "Buttons", new[] { "Normal", "Hard", "VeryHard", "SuperHard" }
                    .Select(n => piece(window, n, true, typeof(Button)).GetComponent<Button>()).ToArray());
                into(window, "MBArena", "MBArenaReward");
                var element = window.transform.Find("Element").gameObject;
                element.SetActive(false);
                wire(element, element.GetComponent(type("GUIStageSelectElement")), "onButtonClicked");

                var shop = panel(g, "BaseManager", "WeaponShop", "GUIShop");
                var item = shop.transform.Find("Item").gameObject;
                item.SetActive(false);

                into(shop, "StoreWindow", "Store");
                into(shop, "InventoryWindow", "Player", "SellAllButton");
                into(shop, "BuyWindow", "BuyText", "BuyMessage");
                into(shop, "SellWindow", "SellText");
                into(shop, "SellAllWindow", "SellAllText");
                wire(item, item.GetComponent(type("GuiItem")), "onClicked");
                wire(shop.transform.Find("ExitButton").gameObject, g.GetComponent(type("BaseManager")), "onWeaponShopExit");
                wire(shop.transform.Find("InventoryWindow/SellAllButton").gameObject, shop.GetComponent(type("GUIShop")), "onSellAll");
                baseShops(g);

                var bm = g.GetComponent(type("BaseManager"));
                Transform child(string path) => g.transform.Find(path);
                wire(child("TimeGate/ButtonYes").gameObject, bm, "onTimeGateConfirm", false);    // the second run
                wire(child("TimeGate/ButtonNo").gameObject, bm, "onTimeGateConfirm", true);      // maniac (shown once opened)
                wire(piece(child("TimeGate").gameObject, "CloseButton", true, typeof(Button)), bm, "onTimeGateCanceled");
                into(g, "TimeGate", "TimeGateText");
                wire(child("TimeGateConfirm/ButtonYes").gameObject, bm, "onTimeGateExecuted");
                wire(child("TimeGateConfirm/ButtonNo").gameObject, bm, "onTimeGateCanceled");
                child("PauseButton").gameObject.SetActive(true);   // shown from the start (pause() hides it, resume() shows it)
                wire(child("PauseButton").gameObject, bm, "onInventoryRequested");
                inventory(child("Inventory").gameObject, bm);   // GuiInventory, as the dungeon's
                wire(piece(child("StageSelect").gameObject, "ExitButton", true, typeof(Button)), bm, "onDungeonExit");
                wire(child("EnemyLibraryWindow/ButtonYes").gameObject, bm, "gotoEnemyLibrary");
                wire(child("EnemyLibraryWindow/ButtonNo").gameObject, bm, "closeEnemyLibraryWindow");
                wire(child("TrainerMBox/ButtonYes").gameObject, bm, "onGotoTutorial");
                wire(child("TrainerMBox/ButtonNo").gameObject, bm, "hideTrainer");
                wire(child("EndingMBox/ButtonYes").gameObject, bm, "onGotoEnding");
                wire(child("EndingMBox/ButtonNo").gameObject, bm, "onHideEnding");
                labels(g);
            }

            // The labels of the village's screens (Message_Message 200-227 on AppText; 107/108 the boxes' yes/no).
            static void labels(GameObject g)
            {
                foreach (var (path, id) in new[] {
                    ("WeaponShop/ExitButton/Text", 200), ("Chestbox/ExitButton/Text", 200), ("ExchangeShop/ExitButton/Text", 200),
                    ("VarietyStore/ExitButton/Text", 200), ("CustomizeShop/ExitButton/Text", 200), ("StageSelect/ExitButton/Text", 200),
                    ("Mine/Information/CloseButton/Text", 227), ("TimeGate/CloseButton/Text", 200),
                    ("WeaponShop/BuyPageButton/Text", 201), ("WeaponShop/SellPageButton/Text", 202), ("WeaponShop/ForgePageButton/Text", 203),
                    ("WeaponShop/ExecuteButton/Text", 204), ("WeaponShop/InventoryWindow/SellAllButton/Text", 205),
                    ("StageSelect/Window/Normal/Text", 206), ("StageSelect/Window/Hard/Text", 207), ("StageSelect/Window/VeryHard/Text", 208),
                    ("StageSelect/Window/SuperHard/Text", 209), ("ExchangeShop/ExchangeButton/Text", 210), ("Chestbox/ToStorage/Text", 211),
                    ("Chestbox/ToInventory/Text", 212), ("Chestbox/TrashBox/Text", 213), ("Chestbox/SortWeapon/Text", 214), ("Chestbox/SortArmor/Text", 215),
                    ("Chestbox/SortHelm/Text", 216), ("Chestbox/SortBoots/Text", 217), ("Chestbox/SortAccessory/Text", 218), ("Chestbox/SortCategory/Text", 219),
                    ("TimeGate/Message", 220), ("TimeGate/ButtonNo/Text", 225), ("TimeGate/TimeGateText", 228), ("TimeGateConfirm/Message", 221), ("EnemyLibraryWindow/Message", 222), ("TrainerMBox/Message", 229), ("EndingMBox/Message", 230),
                    ("VarietyStore/PurchaseButton/Text", 226) })
                    if (g.transform.Find(path) != null || g.transform.Find(path.Substring(0, path.LastIndexOf('/'))) != null) label(g, path, id);
                foreach (var box in new[] { "WeaponShop/BuyWindow", "WeaponShop/SellWindow", "WeaponShop/SellAllWindow", "ExchangeShop/ExchangeWindow",
                             "VarietyStore/MessageBox", "CustomizeShop/MessageBox", "TimeGate", "TimeGateConfirm", "EnemyLibraryWindow", "TrainerMBox", "EndingMBox",
                             "Mine/MBox" })
                {
                    label(g, box + "/ButtonYes/Text", 107);
                    if (box != "TimeGate") label(g, box + "/ButtonNo/Text", 108);
                }
            }

            // The storage chest, the material exchange, the skill tree (the variety store) and the costume shop.
            static void baseShops(GameObject g)
            {
                var baseManager = g.GetComponent(type("BaseManager"));
                var chest = panel(g, "BaseManager", "Chestbox", "GUIStorage");
                var item = chest.transform.Find("Item").gameObject;
                item.SetActive(false);
                wire(item, item.GetComponent(type("GuiItem")), "onClicked");
                wire(piece(chest, "ExitButton", true, typeof(Button)), chest.GetComponent(type("GUIStorage")), "finalize");

                var exchange = panel(g, "BaseManager", "ExchangeShop", "GUIExchange");
                into(exchange, "ExchangeWindow", "ExchangeText");
                wire(exchange.transform.Find("ExchangeWindow/ButtonYes").gameObject, exchange.GetComponent(type("GUIExchange")), "executeExchange");
                wire(piece(exchange, "ExitButton", true, typeof(Button)), baseManager, "onExchangeShopExit");

                var skills = panel(g, "BaseManager", "VarietyStore", "GUISkillTree");
                into(skills, "MessageBox", "PriceText");
                var kinds = ((System.Array)type("MasterTable").GetProperty("skillList").GetValue(null)).Cast<object>()
                    .Select(k => System.Convert.ToInt32(k.GetType().GetProperty("type").GetValue(k))).ToList();   // MasterTable.skillList's SkillTypes
                foreach (var id in Enumerable.Range(0, kinds.Count).Where(i => i == 0 || kinds[i] != kinds[i - 1]))   // a button a group: its first level
                {
                    var b = piece(skills, "Skill" + id, true, "GUISkillTreeButton");
                    set(b, "GUISkillTreeButton", "SkillID", id);
                    set(b, "GUISkillTreeButton", "MaxLevel", kinds.Skip(id).TakeWhile(k => k == kinds[id]).Count());
                    set(b, "GUISkillTreeButton", "MessageID", 150 + kinds[id]);   // Message_Item 150 + SkillType: name, description
                    hide(b, "SelectCursor");
                }

                var costume = panel(g, "BaseManager", "CustomizeShop", "GUICustomizeShop");
                into(costume, "MessageBox", "PriceText");
                foreach (var id in Enumerable.Range(0, ((uint[])type("MasterTable").GetProperty("customizePrice").GetValue(null)).Length))   // a skin a price
                {
                    var e = piece(costume, "Skin" + id, true, "GUICustomizeElement");
                    set(e, "GUICustomizeElement", "ID", id);
                    hide(e, "SelectCursor", "Equip");
                }
            }

            // The enemy library's entries (its Data, as the scene held them), one an EnemyCategory: each monster (StreamingAssets/EnemyLibrary.dat
            // says where the stage data has it and what it drops) and each boss, with the dungeon (StageType) it rules; and the way back to the village.
            internal static void enemyLibrary(GameObject g)
            {
                var dataType = type("GUIEnemyLibrary").GetNestedType("EnemyData", System.Reflection.BindingFlags.NonPublic);
                var bosses = new[] { "CaveBoss", "ForestBoss", "SwampBoss", "RuinBoss", "SeaBoss", "VolcanoBoss", "CastleBoss", "", "OldGod" };   // by StageType
                var categories = System.Enum.GetNames(type("EnemyManager").GetNestedType("EnemyCategory")).TakeWhile(n => n != "Max").ToList();
                var data = System.Array.CreateInstance(dataType, categories.Count);
                for (int i = 1; i < categories.Count; i++)   // 0: None
                {
                    var d = System.Activator.CreateInstance(dataType, true);
                    dataType.GetField("Image").SetValue(d, new Sprite { name = "Enemy" + categories[i] });
                    dataType.GetField("IsBoss").SetValue(d, bosses.Contains(categories[i]));
                    dataType.GetField("Stage").SetValue(d, System.Enum.ToObject(dataType.GetField("Stage").FieldType, System.Math.Max(0, System.Array.IndexOf(bosses, categories[i]))));
                    data.SetValue(d, i);
                }
                set(g, "GUIEnemyLibrary", "Data", data);
                wire(piece(g, "BackButton", true, typeof(Button)), g.GetComponent(type("GUIEnemyLibrary")), "gotoBase");
                label(g, "BackButton/Text", 200);
            }

            // A panel that its owner (BaseManager, FarmController) shows itself: a child of `owner` with `types` (and their default references), inactive,
            // set into the owner's GameObject field of the same name.
            internal static GameObject panel(GameObject owner, string ownerType, string name, params string[] types)
            {
                var p = piece(owner, name, false, types);
                set(owner, ownerType, name, p);
                return p;
            }

            // A child of `parent` built like a scene root (its components with their default references), in place of a
            // default child of the same name. Only while `parent` is not yet active (a root's setup).
            internal static GameObject piece(GameObject parent, string name, bool active, params object[] types)
            {
                var old = parent.transform.Find(name);
                if (old != null) Object.DestroyImmediate(old.gameObject);
                var p = Engine.buildRoot(name, types.Select(t => t as System.Type ?? type((string)t)).ToArray(), x => x.transform.SetParent(parent.transform, false));
                if (!active) p.SetActive(false);
                return p;
            }

            // Sets the named children of `g` inactive.
            static void hide(GameObject g, params string[] children)
            {
                foreach (var n in children) g.transform.Find(n)?.gameObject.SetActive(false);
            }

            // The inspector's On Click wiring: the Button on `button` calls `method` of `target` (with the inspector's argument:
            // as a listener, on buttons that are never cloned).
            internal static void wire(GameObject button, Component target, string method, object arg = null)
            {
                var b = button.GetComponent<Button>() ?? button.AddComponent<Button>();
                if (arg == null) b.onClick.AddPersistentListener(target, method);
                else b.onClick.AddListener(() => target.GetType().GetMethod(method, new[] { arg.GetType() }).Invoke(target, new[] { arg }));
            }
        }
    }
}
