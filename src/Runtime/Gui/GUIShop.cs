/*
 * Runs a shop screen with three tabs: buying from the game's shop list, selling from the player's
 * inventory, and forging equipment to raise its stats. Awake creates two pools of item buttons and
 * wires every button to a handler. OnEnable fills the store list and opens the Buy tab. Clicking
 * an item "grabs" it; the grabItem setter then enables or disables the execute button for the
 * current mode. Execute opens a yes/no window, and its Yes button commits the trade. The int array
 * forgeMaterial is shared scratch space: every call to MasterTable.getForgePrice overwrites it, so
 * it must be read right after the call that filled it.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using app.gui;
using app.manager;

namespace app
{
    public class GUIShop : MonoBehaviour
    {
        /// <summary>
        /// Prefab that both pools create item buttons from; Store and Player are the parents of the
        /// shop list and the inventory list.
        /// </summary>
        [SerializeField] private GuiItem Item;
        [SerializeField] private Transform Store;
        [SerializeField] private Transform Player;
        /// <summary>
        /// This field hides UnityEngine.Color inside the class, which is why the colour constants
        /// below are written as UnityEngine.Color.
        /// </summary>
        [SerializeField] private ColorResource Color;
        [SerializeField] private GUIItemInfoWindow ItemInfoWindow;
        [SerializeField] private Button ExitButton;
        [SerializeField] private RectTransform ScrollViewStore;
        [SerializeField] private RectTransform ScrollViewPlayer;
        [SerializeField] private Transform ScrollViewContentStore;
        [SerializeField] private Transform ScrollViewContentPlayer;
        [SerializeField] private GameObject InventoryWindow;
        [SerializeField] private GameObject StoreWindow;
        [SerializeField] private Button BuyPageButton;
        [SerializeField] private Button SellPageButton;
        [SerializeField] private Button ForgePageButton;
        [SerializeField] private Button ExecuteButton;
        [SerializeField] private Button SellAllButton;
        [SerializeField] private Text Message;
        [SerializeField] private Text SellText;
        [SerializeField] private Text BuyText;
        [SerializeField] private Text BuyMessage;
        [SerializeField] private Text SellAllText;
        [SerializeField] private GUIMessageBox ItemDetailWindow;

        /// <summary>
        /// Backing field for grabItem; assign through the property so the cursor, execute button
        /// and message stay in step with it.
        /// </summary>
        private GuiItem _grabItem;

        [SerializeField] private GUIMessageBox SellAllWindow;
        [SerializeField] private GUIMessageBox SellWindow;
        [SerializeField] private GUIMessageBox BuyWindow;

        private GUICursorControl cursorControl { get; set; } = new GUICursorControl();
        private GUIPadHelper helper { get; set; } = new GUIPadHelper();

        private ObjectPool shopItemPool { get; set; }
        private ObjectPool inventoryItemPool { get; set; }

        private int itemWorkIndex { get; set; }

        /// <summary>
        /// The item the player has picked and is about to act on, or null. Setting it never changes
        /// mode; it only reads mode to decide the button state.
        /// </summary>
        private GuiItem grabItem
        {
            get => _grabItem;
            set
            {
                // Releasing the grab disables execute and closes the info window, so every code
                // path that ends an action only needs to set null.
                if (value == null)
                {
                    cursorControl.grabItem = null;
                    ExecuteButton.interactable = false;
                    ItemInfoWindow.dispose();
                }
                else
                {
                    cursorControl.grabItem = value;
                    // Buy checks run in order: a full bag wins over lack of coins, so a full bag
                    // shows its message even when the item is also too dear.
                    if (mode == Mode.Buy)
                    {
                        // バッグがいっぱいな場合はここで表示
                        if (GameManager.inventory.isFull)
                        {
                            Message.text = TextManager.getText(TextManager.Category.Message, 25);
                            ExecuteButton.interactable = false;
                        }
                        // お金がない場合はここで表示
                        else if (value.data.price > Singleton<SystemManager>.Instance.userData.coins)
                        {
                            Message.text = TextManager.getText(TextManager.Category.Message, 22);
                            ExecuteButton.interactable = false;
                        }
                        else
                        {
                            Message.text = TextManager.getText(TextManager.Category.Message, 29);
                            ExecuteButton.interactable = true;
                        }
                    }
                    else if (mode == Mode.Forge)
                    {
                        // A non-equipment item in Forge mode changes neither the message nor the
                        // execute button, so both keep whatever state they had before.
                        if (value.data.isEquipment)
                        {
                            EquipmentData equipmentData = (EquipmentData)value.data;
                            // Fills forgeMaterial: slot 0 is the coin cost, slots 1 to 3 are the
                            // material counts. Materials are checked first, and the coin test only
                            // picks which message is shown.
                            MasterTable.getForgePrice(equipmentData.baseLevel, equipmentData.forgeCount, forgeMaterial);

                            if (checkForge(forgeMaterial) == false)
                            {
                                ExecuteButton.interactable = false;

                                if (forgeMaterial[0] > Singleton<SystemManager>.Instance.userData.coins)
                                {
                                    Message.text = TextManager.getText(TextManager.Category.Message, 59);
                                }
                                else
                                {
                                    Message.text = TextManager.getText(TextManager.Category.Message, 57);
                                }
                            }
                            else
                            {
                                // Materials are enough, so coins decide. Example: 50 coins against
                                // a cost of 80 disables the button; 100 coins enables it.
                                if (forgeMaterial[0] > Singleton<SystemManager>.Instance.userData.coins)
                                {
                                    Message.text = TextManager.getText(TextManager.Category.Message, 56);
                                    ExecuteButton.interactable = false;
                                }
                                else
                                {
                                    Message.text = TextManager.getText(TextManager.Category.Message, 55);
                                    ExecuteButton.interactable = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only Sell mode reaches here, and any held item can be sold.
                        ExecuteButton.interactable = true;
                        Message.text = TextManager.getText(TextManager.Category.Message, 30);
                    }
                }

                _grabItem = value;
            }
        }

        /// <summary>
        /// Scratch buffer of four counts written by getForgePrice; shared by the setter, execute,
        /// forge, setupForgeItem and updateForgeButtonColors.
        /// </summary>
        private int[] forgeMaterial = new int[4];

        /// <summary>
        /// True when the inventory holds every material that slots 1 and up ask for. Slot i maps to
        /// material IronOre + i - 1, so with length 4 the slots check IronOre and the next two
        /// materials. Slot 0, the coin cost, is not checked here.
        /// </summary>
        private bool checkForge(int[] forgeMaterial)
        {
            for (int i = 1; i < forgeMaterial.Length; i++)
            {
                if (forgeMaterial[i] > InventoryManager.inventory.getMaterialNum((Inventory.Material)((int)Inventory.Material.IronOre + i - 1)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Current tab. Until setMode runs it holds the enum default, Buy.
        /// </summary>
        private Mode mode { get; set; }

        /// <summary>
        /// Builds the pools before OnEnable asks them for buttons, then binds each UI button to its
        /// handler. AddTo ties each subscription to this GameObject's lifetime.
        /// </summary>
        private void Awake()
        {
            shopItemPool = new ObjectPool(Item, Store);
            inventoryItemPool = new ObjectPool(Item, Store);

            SellAllWindow.ButtonYes
                .OnClickAsObservable()
                .Subscribe(_ => executeSellAll())
                .AddTo(gameObject);
            SellAllWindow.ButtonNo
                .OnClickAsObservable()
                .Subscribe(_ => cancelSellAll())
                .AddTo(gameObject);
            SellWindow.ButtonYes
                .OnClickAsObservable()
                .Subscribe(_ => executeSell())
                .AddTo(gameObject);
            SellWindow.ButtonNo
                .OnClickAsObservable()
                .Subscribe(_ => cancelSell())
                .AddTo(gameObject);
            BuyWindow.ButtonYes
                .OnClickAsObservable()
                .Subscribe(_ => executeBuy())
                .AddTo(gameObject);
            BuyWindow.ButtonNo
                .OnClickAsObservable()
                .Subscribe(_ => cancelBuy())
                .AddTo(gameObject);

            BuyPageButton.OnClickAsObservable()
                .Subscribe(_ => setMode(Mode.Buy))
                .AddTo(gameObject);
            SellPageButton.OnClickAsObservable()
                .Subscribe(_ => setMode(Mode.Sell))
                .AddTo(gameObject);
            ForgePageButton.OnClickAsObservable()
                .Subscribe(_ => setMode(Mode.Forge))
                .AddTo(gameObject);

            ExecuteButton.OnClickAsObservable()
                .Subscribe(_ => execute())
                .AddTo(gameObject);

            // The OK subscription is tied to the detail window itself, so it ends with that window
            // rather than with the shop.
            ItemDetailWindow.ButtonOK.OnClickAsObservable()
                .Subscribe(_ => ItemDetailWindow.gameObject.SetActive(false))
                .AddTo(ItemDetailWindow);
        }

        /// <summary>
        /// Gives the three tab buttons the shared tab colour set from the system manager.
        /// </summary>
        void Start()
        {
            BuyPageButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColorTab;
            SellPageButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColorTab;
            ForgePageButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColorTab;
        }

        /// <summary>
        /// Opens the matching confirmation window. Selling uses SellWindow at half price. Buying
        /// and forging share BuyWindow, and executeBuy later splits them by mode. The window opens
        /// even with nothing grabbed, and the commit methods check for null again.
        /// </summary>
        private void execute()
        {
            if (mode == Mode.Sell)
            {
                SellWindow.gameObject.SetActive(true);
                SellWindow.enableYesNo();

                if (grabItem != null)
                {
                    SellText.text = grabItem.data.halfPrice.ToString();
                }
                else
                {
                    SellText.text = "---";
                }
            }
            else if (mode == Mode.Forge)
            {
                BuyWindow.gameObject.SetActive(true);
                BuyWindow.enableYesNo();

                if (grabItem != null)
                {
                    if (grabItem.data.isEquipment)
                    {
                        EquipmentData equipmentData = (EquipmentData)grabItem.data;
                        // Refills forgeMaterial for this item so the coin cost in slot 0 is the
                        // one shown to the player.
                        MasterTable.getForgePrice(equipmentData.baseLevel, equipmentData.forgeCount, forgeMaterial);
                        BuyMessage.text = TextManager.getText(TextManager.Category.Message, 58);
                        BuyText.text = forgeMaterial[0].ToString();
                    }
                }
                else
                {
                    BuyText.text = "---";
                }
            }
            else
            {
                BuyWindow.gameObject.SetActive(true);
                BuyWindow.enableYesNo();

                if (grabItem != null)
                {
                    BuyMessage.text = TextManager.getText(TextManager.Category.Message, 31);
                    BuyText.text = grabItem.data.price.ToString();
                }
                else
                {
                    SellText.text = "---";
                }
            }
        }

        /// <summary>
        /// Yes handler for SellWindow: pays half the price, removes the item's data from the
        /// inventory, then disposes the button. The store is recoloured because the player's coins
        /// have changed.
        /// </summary>
        private void executeSell()
        {
            SellWindow.gameObject.SetActive(false);

            if (grabItem == null)
            {
                Debug.LogWarning("アイテムが選択されていません");
                return;
            }

            // お金を追加
            Singleton<SystemManager>.Instance.userData.addCoin(grabItem.data.halfPrice);

            // アイテム削除
            Inventory inventory = GameManager.inventory;
            var items = inventory.items;
            inventory.removeItem(grabItem.data);

            // アイテム消す
            grabItem.dispose();
            // Going through the setter disables execute and closes the info window.
            grabItem = null;

            updateBuyButtonColors();
        }

        private void cancelSell()
        {
            SellWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Yes handler for BuyWindow; the mode picks whether the shared window meant buy or forge.
        /// </summary>
        private void executeBuy()
        {
            if (mode == Mode.Buy)
            {
                buy();
            }
            else if (mode == Mode.Forge)
            {
                forge();
            }
        }

        /// <summary>
        /// Repeats the setter's checks because the player's state may have changed since the button
        /// was enabled. On success coins are taken and the item's data is added to the inventory.
        /// The store button is disposed, so that entry leaves the list until OnEnable rebuilds it.
        /// </summary>
        private void buy()
        {
            BuyWindow.gameObject.SetActive(false);

            if (grabItem == null)
            {
                Debug.LogWarning("アイテムが選択されていません");
                return;
            }

            if (GameManager.inventory.isFull)
            {
                Debug.LogWarning("これ以上持てません");
                return;
            }

            if (grabItem.data.price > Singleton<SystemManager>.Instance.userData.coins)
            {
                Debug.LogWarning("所持金が足りません");
                return;
            }

            // お金削除
            Singleton<SystemManager>.Instance.userData.subCoin(grabItem.data.price);

            updateBuyButtonColors();

            // アイテム追加
            GameManager.inventory.addItem(grabItem.data);

            // アイテム消す
            grabItem.dispose();
            grabItem = null;

            updateBuyButtonColors();
        }

        /// <summary>
        /// Forges the grabbed equipment. It recomputes the cost, checks coins and then materials,
        /// pays coins and materials, and adds 1 to attack for weapons or 1 to defence for armor,
        /// helm and boots. Then it raises forgeCount.
        /// </summary>
        private void forge()
        {
            BuyWindow.gameObject.SetActive(false);

            if (grabItem == null)
            {
                Debug.LogWarning("アイテムが選択されていません");
                return;
            }

            if (!grabItem.data.isEquipment)
            {
                Debug.LogWarning("装備品ではありません");
                return;
            }

            EquipmentData equipmentData = (EquipmentData)grabItem.data;
            // The price is computed before forgeCount rises, so the player pays the cost of the
            // current level.
            MasterTable.getForgePrice(equipmentData.baseLevel, equipmentData.forgeCount, forgeMaterial);

            if (forgeMaterial[0] > Singleton<SystemManager>.Instance.userData.coins)
            {
                Debug.LogWarning("所持金が足りません");
                return;
            }
            else if (checkForge(forgeMaterial) == false)
            {
                Debug.LogWarning("素材が足りません");
                return;
            }

            // お金、素材を消費
            Singleton<SystemManager>.Instance.userData.subCoin((uint)forgeMaterial[0]);
            // Each material is spent by passing its negated count to addMaterial; slot i again
            // maps to IronOre + i - 1.
            for (int i = 1; i < forgeMaterial.Length; i++)
            {
                InventoryManager.inventory.addMaterial((Inventory.Material)((int)Inventory.Material.IronOre + (i - 1)), -(ushort)forgeMaterial[i]);
            }

            // 鍛冶！
            if (equipmentData.type == ItemData.ItemType.Weapon)
            {
                (equipmentData as WeaponData).attack += 1;
            }
            else if (equipmentData.type == ItemData.ItemType.Armor ||
                equipmentData.type == ItemData.ItemType.Helm ||
                equipmentData.type == ItemData.ItemType.Boots)
            {
                (equipmentData as ArmorData).defence += 1;
            }

            // Increments the forge count and passes it through min(5).
            equipmentData.forgeCount = (equipmentData.forgeCount + 1).min(5);

            // 表示更新
            setupForgeItem(grabItem, grabItem.data);

            // A fully forged item is removed from the list, as updatePlayerInventory also skips
            // such items when it rebuilds.
            if (equipmentData.isMaxForge)
            {
                // アイテム消す
                grabItem.dispose();
            }

            grabItem = null;

            updateForgeButtonColors();
        }

        private void cancelBuy()
        {
            BuyWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// 「購入」ボタンの表示変更（色、金額の赤字など）
        /// </summary>
        private void updateBuyButtonColors()
        {
            bool isFull = GameManager.inventory.isFull;

            // Walks the store's button components; it is called after every coin change so
            // affordability stays current.
            foreach (GuiItem g in Store.GetComponentsInChildren<GuiItem>())
            {
                if (isFull)
                {
                    g.color = Color.ButtonColorsDeactive;
                    g.Icon.color = UnityEngine.Color.grey;

                    if (g.data.price > Singleton<SystemManager>.Instance.userData.coins)
                    {
                        g.PriceText.color = UnityEngine.Color.red;
                    }
                    else
                    {
                        g.PriceText.color = UnityEngine.Color.grey;
                    }
                }
                else
                {
                    if (g.data.price > Singleton<SystemManager>.Instance.userData.coins)
                    {
                        g.PriceText.color = UnityEngine.Color.red;
                        g.color = Color.ButtonColorsDeactive;
                        g.Icon.color = UnityEngine.Color.grey;
                    }
                    else
                    {
                        g.PriceText.color = UnityEngine.Color.white;
                        g.color = Color.ButtonColors;
                        g.Icon.color = UnityEngine.Color.white;
                    }
                }
            }
        }

        /// <summary>
        /// 「売却」ボタンの表示変更（色、金額の赤字など）
        /// </summary>
        private void updateSellButtonColor()
        {
            foreach (GuiItem g in Player.GetComponentsInChildren<GuiItem>())
            {
                g.PriceText.color = UnityEngine.Color.white;
                g.color = Color.ButtonColors;
                g.Icon.color = UnityEngine.Color.white;
            }
        }

        /// <summary>
        /// Recolours each equipment button by its own forge cost, reusing forgeMaterial per item.
        /// Too few coins gives a red price; enough coins but too few materials gives a grey price;
        /// both greyed. Otherwise the button is drawn normally.
        /// </summary>
        private void updateForgeButtonColors()
        {
            foreach (GuiItem g in Player.GetComponentsInChildren<GuiItem>())
            {
                if (g.data.isEquipment)
                {
                    EquipmentData equipmentData = (EquipmentData)g.data;
                    MasterTable.getForgePrice(equipmentData.baseLevel, equipmentData.forgeCount, forgeMaterial);

                    if (forgeMaterial[0] > Singleton<SystemManager>.Instance.userData.coins)
                    {
                        g.PriceText.color = UnityEngine.Color.red;
                        g.color = Color.ButtonColorsDeactive;
                        g.Icon.color = UnityEngine.Color.grey;
                    }
                    else if (checkForge(forgeMaterial) == false)
                    {
                        g.PriceText.color = UnityEngine.Color.grey;
                        g.color = Color.ButtonColorsDeactive;
                        g.Icon.color = UnityEngine.Color.grey;
                    }
                    else
                    {
                        g.PriceText.color = UnityEngine.Color.white;
                        g.color = Color.ButtonColors;
                        g.Icon.color = UnityEngine.Color.white;
                    }
                }
            }
        }

        /// <summary>
        /// Switches tabs. The grab is cleared first, while the old mode is still set; the null path
        /// of the setter does not read mode. The current tab's button is made non-interactable so
        /// it works as a selected tab. Sell and Forge rebuild the inventory list for their own
        /// filter.
        /// </summary>
        private void setMode(Mode newMode)
        {
            grabItem = null;

            mode = newMode;

            if (mode == Mode.Buy)
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 29);
                InventoryWindow.SetActive(false);
                StoreWindow.SetActive(true);
                BuyPageButton.interactable = false;
                SellPageButton.interactable = true;
                ForgePageButton.interactable = true;
                SellAllButton.gameObject.SetActive(false);

                updateBuyButtonColors();
            }
            else if (mode == Mode.Sell)
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 30);
                InventoryWindow.SetActive(true);
                StoreWindow.SetActive(false);
                BuyPageButton.interactable = true;
                SellPageButton.interactable = false;
                ForgePageButton.interactable = true;
                SellAllButton.gameObject.SetActive(true);

                updatePlayerInventory();
                updateSellButtonColor();
            }
            else
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 55);
                InventoryWindow.SetActive(true);
                StoreWindow.SetActive(false);
                BuyPageButton.interactable = true;
                SellPageButton.interactable = true;
                ForgePageButton.interactable = false;
                SellAllButton.gameObject.SetActive(false);

                updatePlayerInventory();
                updateForgeButtonColors();
            }
        }

        /// <summary>
        /// Requests one pooled button per shopList entry under Store and keeps the first as the pad
        /// helper's initial selection. It registers both scroll views and the callbacks, then opens
        /// the Buy tab. Awake must already have created the pools.
        /// </summary>
        void OnEnable()
        {

            GuiItem selectItem = null;

            foreach (ItemData data in Singleton<GameManager>.Instance.shopList)
            {
                GuiItem g = shopItemPool.request<GuiItem>(null);
                g.color = Color.ButtonColors;
                g.setEquip(false);
                g.transform.SetParent(Store);
                g.transform.localScale = Vector3.one;
                g.initialize(
                    Singleton<InventoryManager>.Instance.Resource,
                    data,
                    onItemWorkClicked);

                if (!selectItem)
                {
                    selectItem = g;
                }
            }

            cursorControl.onSelectItemChanged = onSelectCursorChanged;
            helper.setSelect(selectItem.gameObject);
            helper.setDefault(ExitButton.gameObject);
            helper.addScrollView(ScrollViewContentStore, ScrollViewStore);
            helper.addScrollView(ScrollViewContentPlayer, ScrollViewPlayer);

            helper.onSelect = onSelect;

            setMode(Mode.Buy);
        }

        /// <summary>
        /// Returns every inventory button to the pool and requests new ones. It is only called from
        /// setMode's Sell and Forge branches, so the else below is the Forge case.
        /// </summary>
        private void updatePlayerInventory()
        {
            inventoryItemPool.disposeAll(false);

            Inventory inventory = GameManager.inventory;
            var items = inventory.items;

            foreach (ItemData data in items)
            {
                // Forge lists only equipment that is not yet fully forged, and Sell skips locked
                // items. That makes the cast in setupForgeItem valid for every item that reaches
                // it.
                if (mode == Mode.Forge)
                {
                    if (data.isEquipment == false)
                    {
                        continue;
                    }

                    if (((EquipmentData)data).isMaxForge == true)
                    {
                        continue;
                    }
                }
                else if (mode == Mode.Sell)
                {
                    if (data.isLocked == true)
                    {
                        continue;
                    }
                }



                GuiItem g = inventoryItemPool.request<GuiItem>(null);
                g.GetComponent<Button>().colors = Color.ButtonColors;
                g.setEquip(inventory.isEquipped(data));

                g.transform.SetParent(Player);
                g.transform.localScale = Vector3.one;

                // Sell buttons show half price; Forge buttons show the coin cost of the next
                // forge.
                if (mode == Mode.Sell)
                {
                    g.initialize(
                        Singleton<InventoryManager>.Instance.Resource,
                        data,
                        onItemWorkClicked);
                    g.setPrice(data.halfPrice);
                }
                else
                {
                    setupForgeItem(g, data);
                }
            }
        }

        /// <summary>
        /// Initializes a button for an item and sets its price to the forge coin cost. The item
        /// must be EquipmentData, because the cast is not checked.
        /// </summary>
        private void setupForgeItem(GuiItem i, ItemData item)
        {
            i.initialize(
                        Singleton<InventoryManager>.Instance.Resource,
                        item,
                        onItemWorkClicked);

            EquipmentData equipmentData = (EquipmentData)item;
            MasterTable.getForgePrice(equipmentData.baseLevel, equipmentData.forgeCount, forgeMaterial);
            i.setPrice((uint)forgeMaterial[0]);
        }

        /// <summary>
        /// Tears the shop down. It resets the cursor, returns both pools' buttons, clears the grab
        /// and the pad helper, then deactivates the object, so the next activation runs OnEnable
        /// again.
        /// </summary>
        public void dispose()
        {
            cursorControl.reset();
            inventoryItemPool.disposeAll(false);
            shopItemPool.disposeAll(false);
            grabItem = null;
            itemWorkIndex = 0;

            helper.reset();

            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Pad helper callback. Objects without a GuiItem are ignored, and while an item is grabbed
        /// the info window keeps showing the grabbed item rather than following the selection.
        /// </summary>
        private void onSelect(GameObject g)
        {
            if (g == null)
            {
                Debug.LogWarning("選択するオブジェクトが見つかりません");
                return;
            }

            GuiItem i = g.GetComponent<GuiItem>();

            if (i == null)
            {
                return;
            }

            if (grabItem != null)
            {
                return;
            }

            ItemInfoWindow.updateItemInfo(i.data, ItemDetailWindow);
        }

        /// <summary>
        /// Same rule for cursor movement: the info only changes when nothing is grabbed.
        /// </summary>
        private void onSelectCursorChanged(ItemData item)
        {
            if (grabItem != null)
            {
                return;
            }

            ItemInfoWindow.updateItemInfo(item, ItemDetailWindow);
        }

        /// <summary>
        /// Click handler shared by every item button. Clicking the grabbed item again releases it;
        /// any other click grabs the new one and shows forge info in Forge mode or plain item info
        /// otherwise.
        /// </summary>
        private void onItemWorkClicked(GuiItem w)
        {
            if (grabItem == w)
            {
                grabItem = null;
                return;
            }

            grabItem = w;
            if (mode == Mode.Sell || mode == Mode.Buy)
            {
                ItemInfoWindow.updateItemInfo(w.data, ItemDetailWindow);
            }
            else
            {
                ItemInfoWindow.updateForgeInfo(w.data, ItemDetailWindow);
            }
        }

        /// <summary>
        /// Reused between calls and cleared at the start of executeSellAll.
        /// </summary>
        private List<GuiItem> removeItems { get; set; } = new List<GuiItem>();

        /// <summary>
        /// Opens the sell-all confirmation with a preview total: half prices summed over active
        /// inventory buttons whose items are neither equipped nor locked.
        /// </summary>
        public void onSellAll()
        {
            SellAllWindow.gameObject.SetActive(true);

            uint sellPrice = 0;
            Inventory inventory = GameManager.inventory;

            foreach (GuiItem g in Player.GetComponentsInChildren<GuiItem>())
            {
                // 装備中のアイテムはスルー
                if ((g.gameObject.activeSelf == true) &&
                    inventory.isEquipped(g.data) == false &&
                    g.data.isLocked == false)
                {
                    sellPrice += g.data.halfPrice;
                }
            }

            SellAllText.text = sellPrice.ToString();

            SellAllWindow.enableYesNo();
        }

        /// <summary>
        /// Collects the sellable buttons first, then removes the data and disposes each button in a
        /// second pass. The coins are added once, as a single total. Equipped items are skipped;
        /// locked items are already left out of the list in Sell mode.
        /// </summary>
        private void executeSellAll()
        {
            removeItems.Clear();

            SellAllWindow.gameObject.SetActive(false);

            Inventory inventory = GameManager.inventory;
            var items = inventory.items;
            uint sellPrice = 0;

            foreach (GuiItem g in Player.GetComponentsInChildren<GuiItem>())
            {
                // 装備中のアイテムはスルー
                if ((g.gameObject.activeSelf == true) &&
                    inventory.isEquipped(g.data) == false)
                {
                    removeItems.Add(g);
                    sellPrice += g.data.halfPrice;
                }
            }

            foreach (GuiItem g in removeItems)
            {
                inventory.removeItem(g.data);
                g.dispose();
            }

            Singleton<SystemManager>.Instance.userData.addCoin(sellPrice);

            updateBuyButtonColors();

            grabItem = null;
        }

        private void cancelSellAll()
        {
            SellAllWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called when cancel is pressed with nothing grabbed, letting the owner close the shop.
        /// </summary>
        public System.Action cancelHandler { get; set; }

        /// <summary>
        /// Each frame, cancel first drops a grabbed item and only exits when nothing is held. The
        /// pad helper is then updated for navigation.
        /// </summary>
        private void Update()
        {
            if (Singleton<AppInput>.Instance.isCancel)
            {
                if (grabItem != null)
                {
                    grabItem = null;
                }
                else
                {
                    cancelHandler?.Invoke();
                }
            }

            helper.update();
        }

        /// <summary>
        /// Tabs of the shop; Buy is the zero value and the first tab opened.
        /// </summary>
        private enum Mode
        {
            Buy,
            Sell,
            Forge,
        }
    }
}
