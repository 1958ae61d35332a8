/*
 * Drives an inventory screen that mirrors the game inventory into pooled icons in a scroll list
 * and eight fixed equipment slots, where the player sorts, locks, discards, equips, unequips and
 * swaps items. Clicks on list icons and slots drive a small state machine kept in mode. The
 * grabItem setter stores the pick in a shared GUICursorControl and refreshes highlights and
 * buttons from the current mode, so mode is assigned before grabItem. Lock and slot changes set a
 * dirty flag that OnDisable turns into a save in base play mode, and OnEnable rebuilds everything
 * on each opening.
 */
using app.manager;
using System;
using System.Collections.Generic;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace app.gui {

    public class GuiInventory : MonoBehaviour {

        #region Value

        /// <summary>
        /// Interaction state. Default means nothing is picked. Equip means an item from the scroll
        /// list is picked and the slots that accept it are highlighted, so clicking one of them
        /// equips it. EquipInv means an equipment slot is picked: clicking it again unequips it,
        /// and clicking another slot of the same kind swaps the two.
        /// </summary>
        enum Mode {
            Default,
            Equip,
            EquipInv,
        }

        /// <summary>
        /// アイテム並び替えモード
        /// </summary>
        enum SortMode {
            /// <summary>
            /// None restores inventory order. Each other value is one higher than the index of its
            /// button in SelectionButtons, which Awake and updateSortButtonColor rely on.
            /// </summary>
            None,
            Power,
            Rarity,
            Newest,
        }

        /// <summary>
        /// Filter used by updateItemList: None lists every item, and any other type lists only
        /// items of that type.
        /// </summary>
        ItemData.ItemType selectionMode {
            get; set;
        } = app.ItemData.ItemType.None;

        #endregion

        #region Refarence

        /// <summary>
        /// アイテムスクロール部分のコンテント情報<br/>
        /// 所持中アイテムアイコンが並ぶトランスフォーム
        /// </summary>
        [SerializeField]
        Transform ScrollViewContent = default;

        /// <summary>
        /// 素材スクロール部分のコンテント情報<br/>
        /// 所持中素材情報が並ぶトランスフォーム
        /// </summary>
        [SerializeField]
        Transform MaterialContent = default;

        /// <summary>
        /// スクロールビュー自体の情報<br/>
        /// </summary>
        [SerializeField]
        RectTransform ScrollView = default;

        /// <summary>
        /// 所持アイテム表示用アイコンオブジェクトのコピー元
        /// </summary>
        [SerializeField]
        GuiItem ItemData = default;

        /// <summary>
        /// 装備アイテムの表示用アイコン<br/>
        /// 0-1:Weapon
        /// 2: Armor
        /// 3: Helm
        /// 4: Boots
        /// 5-7: Amulet
        /// </summary>
        [SerializeField]
        List<GuiItem> Equipment = default;

        /// <summary>
        /// Element k of this list triggers SortMode k + 1, so element 0 sorts by Power, 1 by Rarity
        /// and 2 by Newest.
        /// </summary>
        [SerializeField]
        List<Button> SelectionButtons = default;

        [SerializeField]
        Text StatusText = default;

        [SerializeField]
        Text ExpText = default;

        [SerializeField]
        Button ExitButton = default;

        [SerializeField]
        Button TrushBoxButton = default;

        [SerializeField]
        Button LockButton = default;

        [SerializeField]
        Image LockButtonImage = default;

        [SerializeField]
        GUIMaterialInfo MaterialInfo = default;

        /// <summary>
        /// Parallel to PageButtons. showPage activates Pages[i] and disables PageButtons[i] for the
        /// chosen i, so PageButtons needs at least as many entries as Pages.
        /// </summary>
        [SerializeField]
        GameObject[] Pages = default;

        [SerializeField]
        Button[] PageButtons = default;

        [SerializeField]
        Text DetailTextLeft = default;

        [SerializeField]
        Text DetailTextRight = default;

        [SerializeField]
        Text DetailTextPet = default;

        [SerializeField]
        GUIPetSkillButton PetSkillA = default;

        [SerializeField]
        GUIPetSkillButton PetSkillB = default;

        [SerializeField]
        Button GotoBase = default;

        [SerializeField]
        GameObject PlayerCoin = default;

        [SerializeField]
        GUIMessageBox GotoBaseWindow = default;

        [SerializeField]
        GUIMessageBox ItemDetailWindow = default;

        [SerializeField]
        GameObject ArenaPanel = default;

        [SerializeField]
        GameObject ExpUP = default;

        [SerializeField]
        Text ExpUPText = default;

        [SerializeField]
        Sprite IconLocked = default;

        [SerializeField]
        Sprite IconUnLocked = default;

        [SerializeField]
        GUIItemInfoWindow ItemInfoWindow = default;

        /// <summary>
        /// Pool of list icons cloned from the ItemData template under ScrollViewContent. It is
        /// emptied with disposeAll before each rebuild in updateItemList and when the window is
        /// closed in dispose.
        /// </summary>
        ObjectPool itemPool {
            get; set;
        }

        ObjectPool materialPool {
            get; set;
        }

        void Awake() {
            // Both pools are created once here. Later openings only empty and refill them.
            itemPool = new ObjectPool(ItemData, ScrollViewContent);
            materialPool = new ObjectPool(MaterialInfo, MaterialContent);

            for (int a = 0; a < SelectionButtons.Count; a++) {
                // The mode is copied into a local so each lambda captures its own value. Button a
                // maps to SortMode a + 1.
                var type = (SortMode)(a + 1);
                SelectionButtons[a].OnClickAsObservable().Subscribe(_ => {
                    onSortClicked(type);
                }).AddTo(gameObject);
            }

            for (int a = 0; a < PageButtons.Length; a++) {
                // A fresh local per iteration keeps each closure bound to its own page. Capturing
                // a directly would leave every button pointing at the loop's final value.
                var index = a;
                PageButtons[a].OnClickAsObservable().Subscribe(_ => {
                    showPage(index);
                }).AddTo(gameObject);
            }

            // Confirming this dialog asks SystemManager to move to base. The GotoBase button below
            // only opens the dialog with yes and no enabled.
            GotoBaseWindow.ButtonYes.OnClickAsObservable().Subscribe(_ => {
                Singleton<SystemManager>.Instance.moveToBase();
            }).AddTo(gameObject);
            GotoBase.OnClickAsObservable().Subscribe(_ => {
                GotoBaseWindow.gameObject.SetActive(true);
                GotoBaseWindow.enableYesNo();
            }).AddTo(gameObject);

            // This subscription's lifetime is tied to the detail window rather than to this
            // object.
            ItemDetailWindow.ButtonOK.OnClickAsObservable().Subscribe(_ => {
                ItemDetailWindow.gameObject.SetActive(false);
            }).AddTo(ItemDetailWindow);
        }

        /// <summary>
        /// Clicking the already active sort button toggles it off. With Power active, pressing
        /// Power again sorts by inventory order and stores None. The stored mode is reapplied each
        /// time OnEnable rebuilds the list.
        /// </summary>
        void onSortClicked(SortMode mode) {
            if (this.sortMode == mode) {
                mode = SortMode.None;
            }
            this.sortCore(mode);
            this.sortMode = mode;
        }

        /// <summary>
        /// Applies one of four comparisons to the visible icons and then recolors the buttons. Any
        /// value other than Power, Rarity or Newest falls back to inventory order.
        /// </summary>
        void sortCore(SortMode mode) {
            switch (mode) {
                case SortMode.Power:
                    this.sort(this.sortPower);
                    break;
                case SortMode.Rarity:
                    this.sort(this.sortRarity);
                    break;
                case SortMode.Newest:
                    this.sort(this.sortNewest);
                    break;
                default:
                    this.sort(this.sortDefault);
                    break;
            }
            this.updateSortButtonColor(mode);
        }

        #region SortButton

        /// <summary>
        /// The button of the active mode gets the deactive color set and all others get the normal
        /// set. For None no index matches, so every button looks normal.
        /// </summary>
        void updateSortButtonColor(SortMode mode) {
            for (int a = 0; a < SelectionButtons.Count; a++) {
                if (((int)mode) == (a + 1)) {
                    this.SelectionButtons[a].colors = Singleton<SystemManager>.Instance.Color.ButtonColorsDeactive;
                }
                else {
                    this.SelectionButtons[a].colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
                }
            }
        }

        /// <summary>
        /// Sorts higher rarity first, with ties kept in inventory order. Example: rarity 3 against
        /// rarity 1 gives 1 - 3 = -2, so the rarity 3 item comes first. With equal rarities,
        /// indices 4 and 7 give -3, so index 4 leads.
        /// </summary>
        int sortRarity(ItemData i0, ItemData i1) {
            var rarity = (int)i1.rarityRaw - (int)i0.rarityRaw;
            if (rarity == 0) {
                return getItemIndex(i0) - getItemIndex(i1);
            }
            else {
                return rarity;
            }
        }

        /// <summary>
        /// Searches InventoryManager.inventory.items linearly by reference, so each comparison
        /// scans the list. An item not found there logs a warning and sorts as if it were at index
        /// 0.
        /// </summary>
        int getItemIndex(ItemData item) {
            for (int a = 0; a < InventoryManager.inventory.items.Count; a++) {
                if (item == InventoryManager.inventory.items[a]) {
                    return a;
                }
            }
            Debug.LogWarning("不正なアイテムインデックスです");
            return 0;
        }

        /// <summary>
        /// Reverses inventory order: the item with the highest index in the inventory list comes
        /// first.
        /// </summary>
        int sortNewest(ItemData i0, ItemData i1) {
            return this.getItemIndex(i1) - this.getItemIndex(i0);
        }

        /// <summary>
        /// Inventory order, which is used when no sort is active.
        /// </summary>
        int sortDefault(ItemData i0, ItemData i1) {
            return this.getItemIndex(i0) - this.getItemIndex(i1);
        }

        /// <summary>
        /// Sorts by the key type * -100 + power in descending order. Example: type 0 with power 50
        /// has key 50, and type 1 with power 120 has key 20, so the first comes before the second.
        /// Type 1 with power 80 has key -20 and follows both.
        /// </summary>
        int sortPower(ItemData i0, ItemData i1) {
            return ((int)i1.type * -100 + i1.power) - ((int)i0.type * -100 + i0.power);
        }
        #endregion

        #endregion

        #region Field

        /// <summary>
        /// ゲームで使用しているものと同じインベントリ<br/>
        /// 装備情報とアイテム名を取得するのに参照している
        /// </summary>
        Inventory inventory {
            get; set;
        }

        /// <summary>
        /// オブジェクト初期化<br/>
        /// ゲームのインベントリから初期化
        /// </summary>
        void OnEnable() {

            // Clears the remembered selection and the pick. The grabItem setter also clears
            // highlights and disables the discard and lock buttons.
            oldSelected = null;
            grabItem = null;

            this.showPage(0);

            // The mode stays Default until the first click on an icon or slot.
            mode = Mode.Default;
            inventory = GameManager.inventory;
            // The list is rebuilt from scratch. The sort mode kept from the previous opening is
            // then applied to it.
            updateItemList();
            this.sortCore(this.sortMode);

            // Slot order follows the Equip enum: two weapons, armor, helm, boots, then three
            // accessories. Each slot gets the click handler of its kind, and that handler passes
            // the item type on to onEquipClicked.
            Equipment[0].initialize(resource, inventory.weapons[0], onWeaponEquipClicked);
            Equipment[1].initialize(resource, inventory.weapons[1], onWeaponEquipClicked);
            Equipment[2].initialize(resource, inventory.armor, onArmorEquipClicked);
            Equipment[3].initialize(resource, inventory.helm, onHelmEquipClicked);
            Equipment[4].initialize(resource, inventory.boots, onBootsEquipClicked);
            Equipment[5].initialize(resource, inventory.getAccessory(0), onAccessoryEquipClicked);
            Equipment[6].initialize(resource, inventory.getAccessory(1), onAccessoryEquipClicked);
            Equipment[7].initialize(resource, inventory.getAccessory(2), onAccessoryEquipClicked);

            // Cursor movement reports the item under the cursor here, so the info window follows
            // it.
            cursorControl.onSelectItemChanged = onSelectCursorChanged;

            // Gamepad navigation starts on the first weapon slot and also covers the scroll list.
            // Selection changes drive the item info window.
            helper.setDefault(Equipment[0].gameObject);
            helper.addScrollView(ScrollViewContent, ScrollView);
            helper.onSelect = onSelect;
            helper.onDeselect = onDeselect;

            ArenaPanel.gameObject.SetActive(Singleton<GameManager>.Instance.Mode == GameManager.GameMode.Arena);

            // 最初にヒットしたアイテムを初期選択状態にする
            bool setTarget = false;
            // Only the first child is ever examined. When the list has any child, it becomes the
            // initial selection. An empty list leaves setTarget false.
            for (int a = 0; a < ScrollViewContent.gameObject.transform.childCount; a++) {
                var child = ScrollViewContent.gameObject.transform.GetChild(a);
                if (a == 0) {
                    helper.setSelect(child.gameObject);
                    setTarget = true;
                    break;
                }
            }

            //装備欄から探す
            foreach (var item in this.Equipment) {
                // This is reached with setTarget false only when the list had no children. The
                // first weapon slot is then selected, and the loop stops right away.
                if (setTarget == false) {
                    helper.setSelect(item.gameObject);
                    setTarget = true;
                    break;
                }
            }

            this.TrushBoxButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
            this.ExitButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;

            //装備アイコン更新
            updateEquipmentIcon();

            var coin = Singleton<SystemManager>.Instance.userData.coins;

            var param = GameManager.player.parameter;

            updateStatusText();

            // Material rows are rebuilt from the 45 material ids on each opening, and ids with a
            // count of zero get no row. Each row shows the material text, whose text id is the
            // material id plus 2, then a space and the count.
            materialPool.disposeAll(false);
            for (int a = 0; a < 45; a++) {
                ushort num = InventoryManager.inventory.getMaterialNum((Inventory.Material)a);
                if (num != 0) {
                    var info = materialPool.request<GUIMaterialInfo>();
                    info.transform.SetParent(this.MaterialContent);
                    info.transform.localScale = Vector3.one;
                    info.Information.text = AppString.build(TextManager.getText(TextManager.Category.Material, a + 2)).Append(' ').Append(num).ToString();
                }
            }

            // Nothing is picked yet, so discarding stays disabled until an unlocked item is
            // grabbed.
            this.TrushBoxButton.interactable = false;

            // Starts a fresh dirty flag for this opening. Lock and slot changes set it again.
            isUpdated = false;

            // The go-to-base button and the coin display are hidden in base and tutorial play
            // modes.
            if (Singleton<SystemManager>.Instance.playMode == SystemManager.PlayMode.Base || 
                Singleton<SystemManager>.Instance.playMode == SystemManager.PlayMode.Tutorial) {
                this.GotoBase.gameObject.SetActive(false);
                this.PlayerCoin.SetActive(false);
            } else {
                this.GotoBase.gameObject.SetActive(true);
                this.PlayerCoin.SetActive(true);
            }

            //エキスUPするの
            if (Singleton<SystemManager>.Instance.purchased) {
                // A purchased boost shows a fixed label. Otherwise an expired timer hides the
                // badge, and a running timer is left for Update to format.
                this.ExpUP.gameObject.SetActive(true);
                this.ExpUPText.text = "ExpUP";
            }else if (Singleton<SystemManager>.Instance.expUPTimer <= 0) {
                this.ExpUP.gameObject.SetActive(false);
            }
        }
        #endregion
        #region Lock
        #region LockButton
        /// <summary>
        /// Toggles the lock flag on the picked item's data. It then syncs the lock icon on the lock
        /// button, on the equipment slot holding that data and on the first active list icon
        /// holding it. Locked items cannot be discarded, so the discard button follows the new
        /// state, and the change marks the inventory for saving.
        /// </summary>
        public void onLockButtonClicked() {
            if (grabItem == null) return;
            if (grabItem.data == null) return;

            grabItem.data.isLocked = !grabItem.data.isLocked;

            this.updateLockIcon(grabItem.data);

            foreach (var item in Equipment) {
                if (grabItem.data == item.data) {
                    item.updateLockIcon();
                    break;
                }
            }
            // Only active children are checked, and the loop stops at the first icon with the same
            // data.
            for (int a = 0; a < ScrollViewContent.transform.childCount; a++) {
                var child = ScrollViewContent.transform.GetChild(a);
                if (child.gameObject.activeSelf) {
                    var item = child.GetComponent<GuiItem>();
                    if (grabItem.data == item.data) {
                        item.updateLockIcon();
                        break;
                    }
                }
            }

            this.TrushBoxButton.interactable = !grabItem.data.isLocked;

            this.isUpdated = true;
        }
        /// <summary>
        /// Shows the locked or unlocked sprite on the lock button for the given data. The data must
        /// not be null.
        /// </summary>
        void updateLockIcon(ItemData data) {

            if (data.isLocked) {
                this.LockButtonImage.sprite = this.IconLocked;
            }
            else {
                this.LockButtonImage.sprite = this.IconUnLocked;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Requests a save only when something changed and the play mode is Base. The null check
        /// covers the case where the SystemManager singleton returns no instance when this object
        /// is disabled.
        /// </summary>
        void OnDisable() {

            if (isUpdated) {
                if (Singleton<SystemManager>.Instance != null) {
                    if (Singleton<SystemManager>.Instance.playMode == SystemManager.PlayMode.Base) {
                        Singleton<SystemManager>.Instance.requestSave(false, AppSaveData.SaveOption.Normal);
                    }
                }
            }
        }
        /// <summary>
        /// Shared builder that showPage clears and refills for each detail text.
        /// </summary>
        StringBuilder builder {
            get;
        } = new StringBuilder();

        #region Emphasis

        Mode mode {
            get; set;
        }

        /// <summary>
        /// Refreshes highlight cursors for mode m. Every mode first clears the cursor on every list
        /// icon except the picked one; Default and EquipInv do the same for slots, while Equip
        /// clears all slots. In Equip mode, the slots that accept the picked item's type are then
        /// set with setCursor(true, 1). That means both weapon slots for a weapon, all three
        /// accessory slots for an accessory, and the single matching slot for armor, helm or boots.
        /// Any other type logs an error.
        /// </summary>
        void updateEmphasisIcon(Mode m, GuiItem grabItem) {
            switch (m) {
                case Mode.Default:
                    executeAllItems(g => {
                        if (g != grabItem) {
                            g.setCursor(false);
                        }
                    });
                    executeAllEquipment(g => {
                        if (g != grabItem) {
                            g.setCursor(false);
                        }
                    });
                    break;
                case Mode.Equip:
                    executeAllItems(g => {
                        if (g != grabItem) {
                            g.setCursor(false);
                        }
                    });
                    foreach (var e in Equipment) {
                        e.setCursor(false);
                    }

                    // grabItem is null when the pick was just cleared. In that case only the
                    // clearing above applies.
                    if (grabItem != null) {
                        if (grabItem.data.type == app.ItemData.ItemType.Weapon) {
                            Equipment[(int)Equip.Weapon0].setCursor(true, 1);
                            Equipment[(int)Equip.Weapon1].setCursor(true, 1);
                            return;
                        }
                        if (grabItem.data.type == app.ItemData.ItemType.Armor) {
                            Equipment[(int)Equip.Armor].setCursor(true, 1);
                            return;
                        }
                        if (grabItem.data.type == app.ItemData.ItemType.Helm) {
                            Equipment[(int)Equip.Helm].setCursor(true, 1);
                            return;
                        }
                        if (grabItem.data.type == app.ItemData.ItemType.Boots) {
                            Equipment[(int)Equip.Boots].setCursor(true, 1);
                            return;
                        }
                        if (grabItem.data.type == app.ItemData.ItemType.Accessory) {
                            Equipment[(int)Equip.Accessory0].setCursor(true, 1);
                            Equipment[(int)Equip.Accessory1].setCursor(true, 1);
                            Equipment[(int)Equip.Accessory2].setCursor(true, 1);
                            return;
                        }
                        Debug.LogError("Invalid itemtype");
                    }
                    break;
                case Mode.EquipInv:
                    executeAllItems(g => {
                        if (g != grabItem) {
                            g.setCursor(false);
                        }
                    });
                    executeAllEquipment(g => {
                        if (g != grabItem) {
                            g.setCursor(false);
                        }
                    });
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region CursorControl
        /// <summary>
        /// Item artwork resources are fetched from InventoryManager on each read and passed to
        /// every icon's initialize call.
        /// </summary>
        public InventoryResource resource {
            get {
                return Singleton<InventoryManager>.Instance.Resource;
            }
        }

        GameObject oldSelected {
            get; set;
        }

        /// <summary>
        /// Persists across openings because OnEnable reapplies it. It starts as None, the enum's
        /// default value.
        /// </summary>
        SortMode sortMode {
            get; set;
        }

        /// <summary>
        /// Holds the shared pick, which the grabItem property below reads and writes.
        /// </summary>
        GUICursorControl cursorControl {
            get; set;
        } = new GUICursorControl();

        /// <summary>
        /// Assigning here also updates highlights for the current mode. It enables discarding only
        /// for an unlocked item with data, and enables the lock button with the matching icon
        /// whenever there is data. Because the highlights read mode, callers set mode first and
        /// grabItem second.
        /// </summary>
        GuiItem grabItem {
            get {
                return cursorControl.grabItem;
            }
            set {
                cursorControl.grabItem = value;
                this.updateEmphasisIcon(mode, value);
                this.TrushBoxButton.interactable = value != null && value.data != null && !value.data.isLocked;

                if (value != null && value.data != null) {
                    this.updateLockIcon(value.data);
                    this.LockButton.interactable = true;
                } else
                        this.LockButton.interactable = false;
            }
        }

        void executeAllEquipment(Action<GuiItem> act) {
            foreach (var item in Equipment) {
                act(item);
            }
        }

        /// <summary>
        /// Visits every child of the list content, including inactive ones.
        /// </summary>
        void executeAllItems(Action<GuiItem> act) {

            for (int a = 0; a < ScrollViewContent.gameObject.transform.childCount; a++) {
                var child = ScrollViewContent.gameObject.transform.GetChild(a);
                var item = child.GetComponent<GuiItem>();
                act(item);
            }
        }
        #endregion


        #region List
        /// <summary>
        /// Scratch list reused by sort so each sort fills the same list.
        /// </summary>
        List<GuiItem> sortTemp {
            get; set;
        } = new List<GuiItem>();

        bool isTutorial {
            get {
                return Singleton<SystemManager>.Instance.isTutorial;
            }
        }

        /// <summary>
        /// 渡された判定関数でアイテムリストを並び替える
        /// </summary>
        public void sort(Func<ItemData, ItemData, int> sortAlgorithm) {
            // Only active children are sorted. List.Sort is not stable, so items that compare as
            // equal may change places.
            sortTemp.Clear();
            for (int a = 0; a < ScrollViewContent.transform.childCount; a++) {
                var child = ScrollViewContent.transform.GetChild(a);
                if (child.gameObject.activeSelf) {
                    sortTemp.Add(child.GetComponent<GuiItem>());
                }
            }

            sortTemp.Sort((a, b) => {
                return sortAlgorithm(a.data, b.data);
            });

            // Detaching and reattaching moves each icon to the end of the sibling order. After the
            // loop, the active icons sit last and in sorted order, behind any inactive children,
            // and the layout shows them sorted.
            foreach (var item in sortTemp) {
                Component c = item;
                c.transform.SetParent(null);
                c.transform.SetParent(ScrollViewContent.transform);
            }
        }
        #endregion

        #region InventoryFunction

        /// <summary>
        /// Empties the pool, then requests one icon per inventory item that passes the
        /// selectionMode filter, in inventory order. Each icon reports clicks to onItemClicked.
        /// Sorting is applied separately afterwards.
        /// </summary>
        void updateItemList() {

            itemPool.disposeAll(false);

            if (selectionMode == app.ItemData.ItemType.None) {
                foreach (var item in inventory.items) {
                    var i = itemPool.request<GuiItem>();
                    i.transform.SetParent(ScrollViewContent);
                    i.transform.localScale = Vector3.one;
                    i.initialize(this.resource, item, onItemClicked);
                }
                return;
            }
            foreach (var item in inventory.items) {
                if (item.type == selectionMode) {
                    var i = itemPool.request<GuiItem>();
                    i.transform.SetParent(ScrollViewContent);
                    i.transform.localScale = Vector3.one;
                    i.initialize(this.resource, item, onItemClicked);
                }
            }
        }
        #endregion

        #region Action

        /// <summary>
        /// Handles a list icon click. From Default or EquipInv, the clicked item becomes the pick
        /// in Equip mode, so a picked slot is dropped in favour of the list item. In Equip mode,
        /// clicking the picked item again cancels back to Default, and clicking another item moves
        /// the pick.
        /// </summary>
        public void onItemClicked(GuiItem item) {

            if (mode == Mode.Default) {
                mode = Mode.Equip;
                grabItem = item;
                return;
            }
            if (mode == Mode.EquipInv) {
                mode = Mode.Equip;
                grabItem = item;
                return;
            }

            if (item == grabItem) {
                mode = Mode.Default;
                grabItem = null;
                return;
            }

            grabItem = item;
        }

        /// <summary>
        /// Discards the picked item. Nothing happens in Default mode or for a locked item. A
        /// missing pick, or a pick without data, just returns to Default. In EquipInv the pick is a
        /// slot, so the item equipped there is the one discarded and unequipped.
        /// </summary>
        public void onTrushBoxClicked() {

            if (mode == Mode.Default) return;

            if (grabItem == null) {
                mode = Mode.Default;
                return;
            }
            if (grabItem.data == null) {
                mode = Mode.Default;
                grabItem = null;
                return;
            }

            if (grabItem.data.isLocked) {
                return;
            }

            removeData();
            mode = Mode.Default;
        }

        /// <summary>
        /// Disposes the first list icon showing the picked data, removes that data from the
        /// inventory, and unequips it if a slot holds it. grabItem is cleared last because the
        /// removal and disarmament both read it.
        /// </summary>
        void removeData() {

            for (int a = 0; a < ScrollViewContent.transform.childCount; a++) {
                var child = ScrollViewContent.transform.GetChild(a);
                var item = child.GetComponent<GuiItem>();
                if (item.data == grabItem.data) {
                    item.dispose();
                    break;
                }
            }
            inventory.items.Remove(grabItem.data);

            if (this.isEqupped(grabItem.data)) {
                disarmament(grabItem);
            }

            grabItem = null;
        }

        /// <summary>
        /// An item counts as equipped when some slot holds the same data reference. A null argument
        /// matches any empty slot.
        /// </summary>
        bool isEqupped(ItemData w) {
            foreach (var item in Equipment) {
                if (w == item.data) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Indices into Equipment. Their order must match the slot list and the offsets used below,
        /// where accessories start at 5.
        /// </summary>
        enum Equip {
            Weapon0,
            Weapon1,
            Armor,
            Helm,
            Boots,
            Accessory0,
            Accessory1,
            Accessory2,
        }

        /// <summary>
        /// Each slot handler only tags the click with its slot's item type.
        /// </summary>
        public void onWeaponEquipClicked(GuiItem equip) {
            onEquipClicked(equip, app.ItemData.ItemType.Weapon);
        }


        public void onArmorEquipClicked(GuiItem equip) {
            onEquipClicked(equip, app.ItemData.ItemType.Armor);
        }

        public void onHelmEquipClicked(GuiItem equip) {
            onEquipClicked(equip, app.ItemData.ItemType.Helm);
        }

        public void onBootsEquipClicked(GuiItem equip) {
            onEquipClicked(equip, app.ItemData.ItemType.Boots);
        }

        public void onAccessoryEquipClicked(GuiItem equip) {
            onEquipClicked(equip, app.ItemData.ItemType.Accessory);
        }

        /// <summary>
        /// Empties the first slot whose data matches equip.data, both in the inventory and on the
        /// slot icon. The match is by data, so a list icon for an equipped item works as well as
        /// the slot itself. The dirty flag is set even when no slot matched.
        /// </summary>
        void disarmament(GuiItem equip) {

            if (equip == null) { return; }

            if (equip.data == Equipment[(int)Equip.Weapon0].data) {
                inventory.weapons[0] = null;
                Equipment[(int)Equip.Weapon0].initialize(resource, null, onWeaponEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Weapon1].data) {
                inventory.weapons[1] = null;
                Equipment[(int)Equip.Weapon1].initialize(resource, null, onWeaponEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Armor].data) {
                inventory.armor = null;
                Equipment[(int)Equip.Armor].initialize(resource, null, onArmorEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Helm].data) {
                inventory.helm = null;
                Equipment[(int)Equip.Helm].initialize(resource, null, onHelmEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Boots].data) {
                inventory.boots = null;
                Equipment[(int)Equip.Boots].initialize(resource, null, onBootsEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Accessory0].data) {
                inventory.setAccessory(0, null);
                Equipment[(int)Equip.Accessory0].initialize(resource, null, onAccessoryEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Accessory1].data) {
                inventory.setAccessory(1, null);
                Equipment[(int)Equip.Accessory1].initialize(resource, null, onAccessoryEquipClicked);
            }
            else if (equip.data == Equipment[(int)Equip.Accessory2].data) {
                inventory.setAccessory(2, null);
                Equipment[(int)Equip.Accessory2].initialize(resource, null, onAccessoryEquipClicked);
            }
            isUpdated = true;
        }

        /// <summary>
        /// Both weapons are read before either is written, so the slots trade contents. Example: A
        /// in slot 0 and B in slot 1 become B and A.
        /// </summary>
        void swapWeapon() {
            var w0 = inventory.weapons[0];
            var w1 = inventory.weapons[1];

            this.Equipment[(int)Equip.Weapon0].initialize(resource, w1, onWeaponEquipClicked);
            this.Equipment[(int)Equip.Weapon1].initialize(resource, w0, onWeaponEquipClicked);

            inventory.weapons[0] = w1;
            inventory.weapons[1] = w0;

            isUpdated = true;
        }

        /// <summary>
        /// Accessory slot k is Equipment[k + 5]. As in swapWeapon, both values are read first;
        /// passing the same index twice leaves everything unchanged.
        /// </summary>
        void swapAccessory(int index0, int index1) {

            var a0 = inventory.getAccessory(index0);
            var a1 = inventory.getAccessory(index1);

            this.Equipment[index0 + 5].initialize(resource, a1, onAccessoryEquipClicked);
            this.Equipment[index1 + 5].initialize(resource, a0, onAccessoryEquipClicked);
            inventory.setAccessory(index0, a1);
            inventory.setAccessory(index1, a0);

            isUpdated = true;
        }

        /// <summary>
        /// 装備スロットに対応するアイテムタイプを取得
        /// </summary>
        /// <param name="equip">対象スロット</param>
        ItemData.ItemType getItemType(GuiItem equip) {

            // Anything that is not a weapon, armor, helm or boots slot counts as an accessory,
            // including list icons.
            if (equip == Equipment[(int)Equip.Weapon0] ||
                equip == Equipment[(int)Equip.Weapon1]) {
                return app.ItemData.ItemType.Weapon;
            }
            if (equip == Equipment[(int)Equip.Armor]) {
                return app.ItemData.ItemType.Armor;
            }
            if (equip == Equipment[(int)Equip.Helm]) {
                return app.ItemData.ItemType.Helm;
            }
            if (equip == Equipment[(int)Equip.Boots]) {
                return app.ItemData.ItemType.Boots;
            }
            return app.ItemData.ItemType.Accessory;
        }

        /// <summary>
        /// Handles a slot click. In Default, the slot becomes the pick in EquipInv. In Equip, a
        /// picked list item of the slot's type is equipped there and everything resets; a different
        /// type instead switches to picking this slot. In EquipInv, clicking the picked slot again
        /// unequips it. Weapon-to-weapon and accessory-to-accessory clicks swap the two slots, and
        /// any other pair changes nothing before the reset.
        /// </summary>
        void onEquipClicked(GuiItem equip, ItemData.ItemType type) {
            switch (mode) {
                case Mode.Default:

                    mode = Mode.EquipInv;
                    grabItem = equip;
                    break;
                case Mode.Equip:
                    if (grabItem == null) {
                        mode = Mode.Default;
                        grabItem = null;
                        break;
                    }
                    // Example: with a helm picked from the list, clicking the armor slot does not
                    // equip anything. The armor slot becomes the new pick in EquipInv mode
                    // instead.
                    if (grabItem.data.type != type) {
                        mode = Mode.EquipInv;
                        grabItem = equip;
                        break;
                    }

                    updateEquipment(equip, grabItem.data);
                    mode = Mode.Default;
                    grabItem = null;
                    break;
                case Mode.EquipInv:
                    if (equip == this.grabItem) {
                        disarmament(equip);
                    }
                    else {
                        // EquipInv is entered only by picking a slot, so both values here are slot
                        // types.
                        var gt = getItemType(grabItem);
                        var et = getItemType(equip);

                        if (gt == app.ItemData.ItemType.Weapon && et == app.ItemData.ItemType.Weapon) {
                            swapWeapon();
                        }
                        else if (gt == app.ItemData.ItemType.Accessory && et == app.ItemData.ItemType.Accessory) {
                            // index0 is the clicked slot and index1 the picked slot, each as an
                            // offset 0 to 2 from the first accessory slot.
                            int index0 = 0;
                            int index1 = 0;

                            if (equip == this.Equipment[(int)Equip.Accessory0]) {
                                index0 = 0;
                            }
                            else if (equip == this.Equipment[(int)Equip.Accessory1]) {
                                index0 = 1;
                            }
                            else if (equip == this.Equipment[(int)Equip.Accessory2]) {
                                index0 = 2;
                            }

                            if (this.grabItem == this.Equipment[(int)Equip.Accessory0]) {
                                index1 = 0;
                            }
                            else if (this.grabItem == this.Equipment[(int)Equip.Accessory1]) {
                                index1 = 1;
                            }
                            else if (this.grabItem == this.Equipment[(int)Equip.Accessory2]) {
                                index1 = 2;
                            }

                            this.swapAccessory(index0, index1);
                        }

                    }

                    // Every EquipInv click ends the pick. List icons are then re-marked, since
                    // swaps and unequips change which items show as equipped.
                    mode = Mode.Default;
                    grabItem = null;

                    updateEquipmentIcon();

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 装備更新専用関数
        /// </summary>
        void updateAccessory(int index, ItemData data) {

            // Puts data into accessory slot index. It then clears another accessory slot still
            // holding the same data, so one accessory does not stay in two slots. Example: an
            // amulet in slot 0 dropped on slot 2 leaves slot 0 empty.
            inventory.setAccessory(index, (AccessoryData)data);

            for (int a = 0; a <= 2; a++) {
                if (index != a &&
                    data == Equipment[a + 5].data) {

                    Equipment[a + 5].initialize(resource, null, onAccessoryEquipClicked);
                    inventory.setAccessory(a, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes data into slot equip and its inventory field. For weapons and accessories, the
        /// same data in a sibling slot is cleared first, so moving the weapon from slot 1 to slot 0
        /// leaves slot 1 empty. The casts rely on onEquipClicked having matched the item type to
        /// the slot, and helm and boots are stored as ArmorData. An unknown slot only logs an
        /// error; icons are refreshed and the dirty flag is set either way.
        /// </summary>
        void updateEquipment(GuiItem equip, ItemData data) {

            if (equip == Equipment[(int)Equip.Weapon0]) {

                if (data == Equipment[(int)Equip.Weapon1].data) {
                    Equipment[(int)Equip.Weapon1].initialize(resource, null, onWeaponEquipClicked);
                    inventory.weapons[1] = null;
                }

                // Equip.Weapon0 and Equip.Weapon1 equal 0 and 1, so they double as indices into
                // inventory.weapons.
                inventory.weapons[(int)Equip.Weapon0] = (WeaponData)data;
                equip.initialize(resource, data, onWeaponEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Weapon1]) {

                if (data == Equipment[(int)Equip.Weapon0].data) {
                    Equipment[(int)Equip.Weapon0].initialize(resource, null, onWeaponEquipClicked);
                    inventory.weapons[0] = null;
                }

                inventory.weapons[(int)Equip.Weapon1] = (WeaponData)data;
                equip.initialize(resource, data, onWeaponEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Armor]) {
                inventory.armor = (ArmorData)data;
                equip.initialize(resource, data, onArmorEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Helm]) {
                inventory.helm = (ArmorData)data;
                equip.initialize(resource, data, onHelmEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Boots]) {
                inventory.boots = (ArmorData)data;
                equip.initialize(resource, data, onBootsEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Accessory0]) {
                updateAccessory(0, data);
                equip.initialize(resource, data, onAccessoryEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Accessory1]) {
                updateAccessory(1, data);
                equip.initialize(resource, data, onAccessoryEquipClicked);
            }
            else if (equip == Equipment[(int)Equip.Accessory2]) {
                updateAccessory(2, data);
                equip.initialize(resource, data, onAccessoryEquipClicked);
            }
            else {
                Debug.LogError($"Unknown Equipment{equip}");
            }

            updateEquipmentIcon();

            isUpdated = true;
        }
        #endregion

        /// <summary>
        /// アイテム装備アイコン更新
        /// </summary>
        void updateEquipmentIcon() {

            // Marks each list icon, active or not, with whether its data sits in any slot.
            for (int a = 0; a < this.ScrollViewContent.transform.childCount; a++) {
                var child = ScrollViewContent.transform.GetChild(a);
                var item = child.GetComponent<GuiItem>();

                if (this.isEqupped(item.data)) {
                    item.setEquip(true);
                }
                else {
                    item.setEquip(false);
                }
            }
        }

        #region State
        /// <summary>
        /// Dirty flag. Lock toggles and slot changes set it, OnEnable clears it, and OnDisable
        /// reads it to decide whether to save.
        /// </summary>
        bool isUpdated {
            get; set;
        }
        #endregion

        #region Callback

        public Action cancelHandler {
            get; set;
        }

        /// <summary>
        /// Losing gamepad selection disposes the item info window.
        /// </summary>
        void onDeselect() {
            ItemInfoWindow.dispose();
        }
        /// <summary>
        /// Only selections carrying a GuiItem refresh the info window; other selectable objects are
        /// ignored.
        /// </summary>
        void onSelect(GameObject g) {
            var guiItem = g.GetComponent<GuiItem>();
            if (guiItem == null) {
                return;
            }
            updateItemInfo(guiItem.data);
        }
        void updateItemInfo(ItemData item) {
            ItemInfoWindow.updateItemInfo(item, ItemDetailWindow);
        }

        void onSelectCursorChanged(ItemData item) {
            updateItemInfo(item);
        }
        #endregion

        #region UpdateStatus
        /// <summary>
        /// Fills the short status and experience texts from the current player. MP is truncated to
        /// an int here, while showPage prints it unconverted. Example: level 5 with 30 of 40 HP and
        /// 12 of 20 MP reads "Lv.5", then "HP30/40 MP12/20".
        /// </summary>
        void updateStatusText() {

            var player = GameManager.player;

            this.StatusText.text = AppString.build("Lv.").Append(player.playerLevel).Append('\n')
                .Append("HP").Append(player.hp).Append('/').Append(player.maxHP)
                .Append(" MP").Append((int)player.mp).Append('/').Append(player.maxMP)
                .ToString();
            this.ExpText.text = AppString.build("Exp").Append(player.playerExp).Append('/').Append(player.nextExp).ToString();
        }
        #endregion

        #region Page

        /// <summary>
        /// Shows only the page at index and disables that page's own button so it cannot be pressed
        /// again. Index 2 is the detail page, whose texts are rebuilt each time it is shown. Player
        /// totals go on the left; attack, defence and move speed go on the right, and pet data is
        /// added when a pet exists.
        /// </summary>
        void showPage(int index) {
            for (int i = 0; i < Pages.Length; ++i) {
                if (index == i) {
                    Pages[i].SetActive(true);
                    PageButtons[i].interactable = false;
                }
                else {
                    Pages[i].SetActive(false);
                    PageButtons[i].interactable = true;
                }
            }

            if (index == 2) {

                var p = GameManager.player;

                builder.Clear();
                builder
                    .Append(Singleton<SystemManager>.Instance.userName)
                    .Append('\n')
                    .Append("Lv.").Append(p.playerLevel)
                    .Append('\n')
                    .Append("EXP ").Append(p.playerExp).Append('/').Append(p.nextExp)
                    .Append('\n')
                    .Append("HP ").Append(p.hp).Append('/').Append(p.maxHP)
                    .Append('\n')
                    .Append("MP ").Append(p.mp).Append('/').Append(p.maxMP)
                    .Append('\n')
                    .Append(TextManager.getText(TextManager.Category.System2, 53))
                    .Append(Singleton<SystemManager>.Instance.achievement.coin)
                    .Append('\n')
                    .Append(TextManager.getText(TextManager.Category.System2, 52));
                builder.Append(Singleton<SystemManager>.Instance.achievement.killCount);

                DetailTextLeft.text = builder.ToString();
                builder.Clear();
                builder.Append('\n')
                    .Append(TextManager.getText(TextManager.Category.System, 35)).Append(TextManager.getText(TextManager.Category.System, 41)).Append(' ').Append(p.getWeaponAttack(false)).Append('\n')
                    .Append(TextManager.getText(TextManager.Category.System, 35)).Append(TextManager.getText(TextManager.Category.System, 42)).Append(' ').Append(p.getWeaponAttack(true)).Append('\n')
                    .Append(TextManager.getText(TextManager.Category.System, 36)).Append(' ').Append(p.getDefence()).Append('\n')
                    .Append(TextManager.getText(TextManager.Category.System, 39)).Append(' ').Append(p.getMoveSpeed()).Append('%');
                DetailTextRight.text = builder.ToString();

                var pet = Singleton<SystemManager>.Instance.pet;
                //ペットいる？
                if (pet != null) {

                    builder.Clear();
                    builder.Append(pet.name).Append('\n')
                        .Append(TextManager.getText(TextManager.Category.System, 51)).Append('.').Append(pet.level).Append('\n')
                        .Append(TextManager.getText(TextManager.Category.System, 52)).Append('.').Append(pet.exp)
                            .Append('/').Append(MasterTable.getNextPetExp(pet.level));
                    DetailTextPet.text = builder.ToString();

                    // Each skill button is set up with the pet and one of its two skills.
                    PetSkillA.setup(pet, pet.getSkill(0));
                    PetSkillB.setup(pet, pet.getSkill(1));
                }
                else {
                    // With no pet, the pet text is emptied and both skill buttons are hidden.
                    this.DetailTextPet.text = string.Empty;
                    this.PetSkillA.gameObject.SetActive(false);
                    this.PetSkillB.gameObject.SetActive(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// ウィンドウ閉じる動作
        /// </summary>
        public void dispose() {

            // Closing returns list icons to the pool, resets gamepad state and deactivates the
            // object. Deactivation runs OnDisable and its save check.
            itemPool.disposeAll(false);

            helper.reset();
            this.gameObject.SetActive(false);
        }

        #region GUIController
        GUIPadHelper helper {
            get; set;
        } = new GUIPadHelper();

        /// <summary>
        /// Runs gamepad navigation every frame. Unless the boost was purchased, it also shows or
        /// hides the ExpUP badge from the remaining timer.
        /// </summary>
        void Update() {
            helper.update();

            if(Singleton<SystemManager>.Instance.purchased == false) {
                if(Singleton<SystemManager>.Instance.expUPTimer <= 0) {
                    this.ExpUP.gameObject.SetActive(false);
                }else {
                    this.ExpUP.gameObject.SetActive(true);
                    float timer = Singleton<SystemManager>.Instance.expUPTimer;
                    // Converts seconds to minutes and seconds. Example: 125.7 gives 2 minutes and
                    // 5 seconds, shown as "ExpUP 02:05".
                    int minutes = (int)(timer / 60f);
                    int secs = (int)(timer - minutes * 60f);
                    this.ExpUPText.text = AppString.build("ExpUP").Append(string.Format($" {minutes:00}:{secs:00}")).ToString();

                }
            }
        }
        #endregion


    }

}
