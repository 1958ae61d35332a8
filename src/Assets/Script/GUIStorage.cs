/*
 * Lets the player move items between the inventory and the storage chest, filter them by type,
 * reorder them and discard them, then writes the result back when finalize is called. OnEnable
 * copies the real inventory and storage lists into local linked lists and builds one pooled
 * GuiItem per item. Every later move, discard and filter works only on these copies:
 * inventoryItems and storageItems hold the data, and inventoryOrig and storageOrig hold the
 * widgets in load or arrival order. Clicking an item makes it grabItem, and per-frame observers
 * keep the move and trash buttons in step with it. finalize rebuilds the real lists only if
 * something changed, saves, and returns the widgets to the pool.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using app.gui;
using app.manager;
using UniRx;

namespace app {
    /// <summary>
    /// ストレージ要素を表示・管理するクラス
    /// </summary>
    public class GUIStorage : MonoBehaviour
    {
        //ソート用のボタン
        [SerializeField] private Button SortWeapon;
        [SerializeField] private Button SortArmor;
        [SerializeField] private Button SortHelm;
        [SerializeField] private Button SortBoots;
        [SerializeField] private Button SortAccessory;
        [SerializeField] private Button TrashBox;
        [SerializeField] private Button SortCategory;
        [SerializeField] private Button ToStorage;
        [SerializeField] private Button ToInventory;

        [SerializeField] private Transform InventoryContent;
        [SerializeField] private Transform StorageContent;
        [SerializeField] app.gui.GuiItem Item;

        [SerializeField] private Text InventoryCapacity;
        [SerializeField] private Text StorageCapacity;

        [SerializeField] private GUIItemInfoWindow ItemInfo;
        [SerializeField] private GUIMessageBox SkillInfo;

        private ObjectPool itemPool { get; set; }

        private LinkedList<ItemData> inventoryItems { get; set; } = new LinkedList<ItemData>();
        private LinkedList<ItemData> storageItems { get; set; } = new LinkedList<ItemData>();

        private ItemData.ItemType filterType { get; set; } = ItemData.ItemType.None;

        /// <summary>
        /// Indexed by ItemType value, so that setFilterType can find the active filter's button by
        /// comparing the list index with (int)type.
        /// </summary>
        private List<Button> sortButtons { get; } = new List<Button>(6);
        /// <summary>
        /// Widgets in the order they were loaded or moved in; getItemIndex uses positions here to
        /// restore the default order, and filtering walks these lists rather than the scene
        /// hierarchy.
        /// </summary>
        private LinkedList<app.gui.GuiItem> inventoryOrig { get; } = new LinkedList<app.gui.GuiItem>();
        private LinkedList<app.gui.GuiItem> storageOrig { get; } = new LinkedList<app.gui.GuiItem>();

        private Inventory inventory { get { return GameManager.inventory; } }
        private Storage storage { get { return Singleton<SystemManager>.Instance.storage; } }
        private int maxInventory { get { return inventory.maxCount; } }
        private int maxStorage { get { return Singleton<SystemManager>.Instance.skillData.storage; } }
        /// <summary>
        /// Set by every move and discard and cleared by updateItemList; finalize skips the
        /// write-back and the save while it is false.
        /// </summary>
        private bool isDataChanged { get; set; }

        private void Awake()
        {
            // Pooled widgets are created under InventoryContent; updateItemList passes the real
            // parent on each request.
            itemPool = new ObjectPool(Item, InventoryContent);
            ToStorage.OnClickAsObservable().Subscribe(_ => toStorage()).AddTo(gameObject);
            ToInventory.OnClickAsObservable().Subscribe(_ => toInventory()).AddTo(gameObject);
            SortWeapon.OnClickAsObservable().Subscribe(_ => setFilterType(ItemData.ItemType.Weapon)).AddTo(gameObject);
            SortArmor.OnClickAsObservable().Subscribe(_ => setFilterType(ItemData.ItemType.Armor)).AddTo(gameObject);
            SortHelm.OnClickAsObservable().Subscribe(_ => setFilterType(ItemData.ItemType.Helm)).AddTo(gameObject);
            SortBoots.OnClickAsObservable().Subscribe(_ => setFilterType(ItemData.ItemType.Boots)).AddTo(gameObject);
            SortAccessory.OnClickAsObservable().Subscribe(_ => setFilterType(ItemData.ItemType.Accessory)).AddTo(gameObject);
            SortCategory.OnClickAsObservable().Subscribe(_ => setCategorySort()).AddTo(gameObject);
            // The null placeholder fills index 0, so the buttons must be added in enum order for
            // index i to line up with the filter whose value is i.
            sortButtons.Add(null);
            sortButtons.Add(SortWeapon);
            sortButtons.Add(SortArmor);
            sortButtons.Add(SortHelm);
            sortButtons.Add(SortBoots);
            sortButtons.Add(SortAccessory);
            TrashBox.OnClickAsObservable().Subscribe(_ => discard()).AddTo(gameObject);
            // ObserveEveryValueChanged re-runs the check every frame, so the buttons also react to
            // capacity changes while the same item stays grabbed.
            this.ObserveEveryValueChanged(t => checkToStorageButton(t.grabItem)).Subscribe(x => ToStorage.interactable = x).AddTo(gameObject);
            this.ObserveEveryValueChanged(t => checkToInventoryButton(t.grabItem)).Subscribe(x => ToInventory.interactable = x).AddTo(gameObject);
            this.ObserveEveryValueChanged(t => t.grabItem).Subscribe(x => updateTrackbox(x)).AddTo(gameObject);

        }

        private void discard()
        {
            //変なアイテムを捨てないように
            if (grabItem == null || grabItem.data == null || grabItem.data.isLocked) { return; }

            //全部クリア
            inventoryItems.Remove(grabItem.data);
            storageItems.Remove(grabItem.data);
            // Clears any equipment slot that still points at the discarded item, so it is not left
            // equipped after it leaves both lists.
            disarmament(grabItem.data);
            storageOrig.Remove(grabItem);
            inventoryOrig.Remove(grabItem);
            grabItem.dispose();
            // Reparenting under this object takes the widget out of both content panels, so sort,
            // which walks a panel's children, no longer sees it.
            grabItem.gameObject.transform.SetParent(transform);
            grabItem = null;
            updateCapacityText();
            isDataChanged = true;
        }

        private void updateTrackbox(app.gui.GuiItem i)
        {
            if(i == null || i.data == null)
            {
                TrashBox.interactable = false;
            }else
            {
                TrashBox.interactable = !i.data.isLocked;
            }
        }

        private bool checkToStorageButton(app.gui.GuiItem item)
        {
            if (item == null) { return false; }
            if (!inventoryItems.Contains(item.data)) { return false; }
            // Storage capacity comes from skillData rather than from the Storage object, so
            // upgrading that skill raises the limit shown in updateCapacityText.
            if (storageItems.Count >= maxStorage) { return false; }
            return true;
        }

        private bool checkToInventoryButton(app.gui.GuiItem item)
        {
            if (item == null) { return false; }
            if (!storageItems.Contains(item.data)) { return false; }
            if (inventoryItems.Count >= maxInventory) { return false; }
            return true;
        }

        private void setFilterType(ItemData.ItemType type)
        {
            // Pressing the active filter's button again turns filtering off.
            if (filterType == type) { type = ItemData.ItemType.None; }
            //なんかこれいいなみたいなことをやっていると
            //Enumの設計に関する調整が必要になる可能性がある
            setFilterTypeCore(type, inventoryOrig);
            setFilterTypeCore(type, storageOrig);
            filterType = type;
            for (var i = 0; i < sortButtons.Count; i++)
            {
                var b = sortButtons[i];
                if(b == null) { continue; }
                // The active filter's button gets the deactive colours as a highlight; with None
                // active, no non-null button matches.
                if(i == (int)type)
                {
                    b.colors = Singleton<SystemManager>.Instance.Color.ButtonColorsDeactive;
                }else
                {
                    b.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
                }
            }
            //フィルタリングされて見えなくなったものはcursor落とす
            if(grabItem != null && ! grabItem.gameObject.activeSelf)
            {
                grabItem.setCursor(false, 0);
                grabItem = null;
            }
        }

        private void setFilterTypeCore(ItemData.ItemType type, LinkedList<app.gui.GuiItem> list)
        {
            foreach(var i in list)
            {
                if(i == null) { continue; }
                // With None, every widget is shown; under a type filter, widgets without data keep
                // whatever visibility they already had.
                if(type == ItemData.ItemType.None) {
                    i.gameObject.SetActive(true);
                    continue;
                }
                if(i.data == null) { continue; }
                i.gameObject.SetActive(i.data.type == type);
            }
        }

        private void toStorage()
        {
            if (grabItem == null) { return; }
            // Acts only on items currently on the inventory side.
            if (!inventoryItems.Contains(grabItem.data)) { return; }
            inventoryItems.Remove(grabItem.data);
            storageItems.AddLast(grabItem.data);
            inventoryOrig.Remove(grabItem);
            // Appending to storageOrig puts the moved item last in the storage panel's default
            // order.
            storageOrig.AddLast(grabItem);
            grabItem.transform.SetParent(StorageContent);
            isDataChanged = true;
            grabItem.setCursor(false, 0);
            grabItem = null;
            updateCapacityText();
            // With category sort on, the destination panel is re-sorted so the new item lands in
            // its sorted place instead of at the end.
            if (isCategorySort)
            {
                sort(sortPower, StorageContent);
            }
        }

        private void toInventory()
        {
            if (grabItem == null) { return; }
            if (!storageItems.Contains(grabItem.data)) { return; }
            storageItems.Remove(grabItem.data);
            inventoryItems.AddLast(grabItem.data);
            storageOrig.Remove(grabItem);
            inventoryOrig.AddLast(grabItem);
            grabItem.transform.SetParent(InventoryContent);
            isDataChanged = true;
            grabItem.setCursor(false, 0);
            grabItem = null;
            updateCapacityText();
            if (isCategorySort)
            {
                sort(sortPower, InventoryContent);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Each time the window opens, the filter and category sort are reset and the lists are
        /// reloaded from the real data, so unfinalized edits from an earlier opening are dropped.
        /// </summary>
        private void OnEnable()
        {
            filterType = ItemData.ItemType.None;
            foreach(var b in sortButtons)
            {
                if(b == null) { continue; }
                b.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
            }
            SortCategory.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
            isCategorySort = false;
            updateItemList();
            updateCapacityText();
        }

        private void updateCapacityText()
        {
            // Shows count over limit, e.g. 12 items with a limit of 30 gives "12/30".
            InventoryCapacity.text = inventoryItems.Count + "/" + maxInventory;
            StorageCapacity.text = storageItems.Count + "/" + maxStorage;
        }

        /// <summary>
        /// Writes the edited lists back into the real Inventory and Storage only when isDataChanged
        /// is set, then always releases the widgets, empties the local lists and tells BaseManager
        /// the chest is closed.
        /// </summary>
        public void finalize()
        {
            //何も変更されてなかったら処理しないように
            if (isDataChanged)
            {
                //ここでもっかいinventryとstorageを更新する
                inventory.items.Clear();
                foreach (var i in inventoryItems)
                {
                    // The inventory is refilled through addItem, in the order kept by
                    // inventoryItems.
                    inventory.addItem(i);
                }
                storage.items.Clear();
                foreach (var i in storageItems)
                {
                    storage.items.Add(i);
                    // Every item placed in storage is unequipped, since an item moved out of the
                    // inventory may still be in an equipment slot.
                    disarmament(i);
                }
                //ついでにセーブ
                Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            }
            itemPool.disposeAll(false);
            storageOrig.Clear();
            inventoryOrig.Clear();
            storageItems.Clear();
            inventoryItems.Clear();
            Singleton<BaseManager>.Instance.onChestboxClosed();
        }

        /// <summary>
        /// Checks the equipment slots in a fixed order and clears only the first slot that holds
        /// the item, returning at once.
        /// </summary>
        private void disarmament(ItemData item) {
            if(item == inventory.weapons[0]) { inventory.weapons[0] = null; return; }
            if(item == inventory.weapons[1]) { inventory.weapons[1] = null; return; }
            if(item == inventory.armor) { inventory.armor = null; return; }
            if(item == inventory.helm) { inventory.helm = null; return; }
            if(item == inventory.boots) { inventory.boots = null; return; }
            if(item == inventory.getAccessory(0)) { inventory.setAccessory(0, null); return; }
            if(item == inventory.getAccessory(1)) { inventory.setAccessory(1, null); return; }
            if(item == inventory.getAccessory(2)) { inventory.setAccessory(2, null); return; }
        }

        private void equipped(ItemData item)
        {
        }

        private void updateItemList()
        {
            isDataChanged = false;
            // Starts from an empty state so a reload never duplicates widgets or data from the
            // last opening.
            itemPool.disposeAll(false);
            inventoryItems.Clear();
            storageItems.Clear();
            storageOrig.Clear();
            inventoryOrig.Clear();
            foreach (var i in inventory.items) {
                //1週目はすべてinventoryから全要素追加する
                var o = itemPool.request<app.gui.GuiItem>(InventoryContent);
                o.transform.localScale = Vector3.one;
                o.initialize(Singleton<InventoryManager>.Instance.Resource, i, onItemClicked);
                // Only inventory widgets can show the equipped mark; storage widgets are always
                // shown unequipped.
                o.setEquip(inventory.isEquipped(i));
                // A reused pooled object may sit anywhere among its siblings, so it is moved to
                // the end to make panel order match list order.
                o.transform.SetAsLastSibling();
                inventoryItems.AddLast(i);
                inventoryOrig.AddLast(o);
            }
            foreach(var i in storage.items) {
                var o = itemPool.request<app.gui.GuiItem>(StorageContent);
                o.transform.localScale = Vector3.one;
                o.initialize(Singleton<InventoryManager>.Instance.Resource, i, onItemClicked);
                o.setEquip(false);
                o.transform.SetAsLastSibling();
                storageItems.AddLast(i);
                storageOrig.AddLast(o);
            }
        }

        private app.gui.GuiItem grabItem { get; set; }

        /// <summary>
        /// Clicking the grabbed item again releases it; clicking another item moves the cursor and
        /// the grab to that item.
        /// </summary>
        private void onItemClicked(app.gui.GuiItem item)
        {
            if (item == grabItem)
            {
                item.setCursor(false, 0);
                grabItem = null;
            }else
            {
                if (grabItem != null)
                {
                    grabItem.setCursor(false, 0);
                }
                item.setCursor(true, 0);
                grabItem = item;
            }
            // The info window shows the grabbed item, or is cleared with null when nothing is
            // grabbed.
            if (grabItem != null)
            {
                ItemInfo.updateItemInfo(grabItem.data, SkillInfo);
            }else
            {
                ItemInfo.updateItemInfo(null, SkillInfo);
            }
        }

        private int sortDefaultInventory(ItemData i0, ItemData i1)
        {
            // Orders by position in inventoryOrig, e.g. positions 3 and 1 give 2, so the first
            // item sorts after the second.
            return getItemIndex(i0) - getItemIndex(i1);
        }

        private int sortDefaultStorage(ItemData i0, ItemData i1)
        {
            return getItemIndexStorage(i0) - getItemIndexStorage(i1);
        }

        private int getItemIndex(ItemData item)
        {
            int i = 0;
            foreach (var d in inventoryOrig)
            {
                if(item == d.data)
                {
                    return i;
                }
                i++;
            }
            //事故ったときは強制的にソートの優先度を高くしておく
            Debug.LogWarning("不正なアイテムインデックスです");
            // An item that is not found gets index 0 and sorts as if it came first.
            return 0;
        }

        private int getItemIndexStorage(ItemData item)
        {
            int i = 0;
            foreach (var d in storageOrig)
            {
                if (item == d.data)
                {
                    return i;
                }
                i++;
            }
            //事故ったときは強制的にソートの優先度を高くしておく
            Debug.LogWarning("不正なアイテムインデックスです");
            return 0;
        }

        private int sortPower(ItemData i0, ItemData i1)
        {
            // Key is type * -100 + power, and the result is key(i1) - key(i0), so higher keys come
            // first; e.g. type 1 with power 30 (key -70) against type 2 with power 50 (key -150)
            // gives -80, so the type 1 item comes first.
            return (int)i1.type * -100 + i1.power - ((int)i0.type * -100 + i0.power);
        }

        private bool isCategorySort { get; set; }

        private void setCategorySort()
        {
            // Turning category sort off restores each panel's default order; turning it on sorts
            // both panels by type and power.
            if (isCategorySort)
            {
                sort(sortDefaultInventory, InventoryContent);
                sort(sortDefaultStorage, StorageContent);
            } else {
                sort(sortPower, InventoryContent);
                sort(sortPower, StorageContent);
            }
            isCategorySort = !isCategorySort;
            if (isCategorySort){
                SortCategory.colors = Singleton<SystemManager>.Instance.Color.ButtonColorsDeactive;
            } else {
                SortCategory.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
            }
        }

        /// <summary>
        /// Reused buffer for sort, so each call does not allocate a new list.
        /// </summary>
        private List<app.gui.GuiItem> sortTemp = new List<app.gui.GuiItem>();

        /// <summary>
        /// parent直下のオブジェクトをメンバキー(ItemData)によるソートアルゴリズムにて順番を整理する
        /// </summary>
        /// <param name="sortAlgorithm"></param>
        /// <param name="parent"></param>
        public void sort(Func<ItemData, ItemData, int> sortAlgorithm, Transform parent)
        {
            sortTemp.Clear();
            for (int i = 0; i < parent.transform.childCount; i++)
            {
                var c = parent.GetChild(i);
                // Hidden (filtered-out) children are left where they are, so after sorting they
                // end up ahead of the sorted visible ones.
                if (!c.gameObject.activeSelf) { continue; }
                sortTemp.Add(c.GetComponent<app.gui.GuiItem>());
            }
            // List.Sort is not stable, so items that compare equal may swap places.
            sortTemp.Sort((a, b) => sortAlgorithm(a.data, b.data));
            foreach (var c in sortTemp)
            {
                // Moving each widget to the end in sorted order leaves the visible children in
                // that order.
                c.transform.SetAsLastSibling();
            }
        }
    }
}
