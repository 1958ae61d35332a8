/*
 * Keeps one shared Inventory in a static property and rebuilds it: clear empties it,
 * reloadInventory gives the starting equipment, and initialize refills potions and resets the kill
 * counts. The serialized Resource holds the sprites that item classes fetch through the
 * InventoryManager singleton.
 */
using UnityEngine;

// アイテムと装備の管理を行う..
namespace app
{
    public class InventoryManager : Singleton<InventoryManager>
    {
        /// <summary>
        /// Static, so getInventory on any instance returns this same object. clear and
        /// reloadInventory replace it rather than emptying it, so references held elsewhere keep
        /// pointing at the old one.
        /// </summary>
        public static Inventory inventory { get; private set; } = new Inventory();

        public Inventory getInventory()
        {
            return inventory;
        }

        public void clear()
        {
            inventory = new Inventory();
        }

        public void reloadInventory()
        {
            inventory = new Inventory();

            inventory.items.Clear();
            if (Singleton<SystemManager>.Instance.isTutorial)
            {
                // Starting gear is also added to items, so getIndex can find it and the slots
                // survive a save.
                inventory.weapons[0] = app.manager.GameManager.table.createWeapon(WeaponData.Category.Sword, 1, ItemData.Rarity.Common);
                inventory.weapons[1] = null;
                inventory.armor = null;
                inventory.items.Add(inventory.weapons[0]);
            }
            else
            {
                inventory.weapons[0] = app.manager.GameManager.table.createWeapon(WeaponData.Category.Sword, 1, ItemData.Rarity.Common);
                inventory.weapons[1] = app.manager.GameManager.table.createWeapon(WeaponData.Category.Bow, 1, ItemData.Rarity.Common);
                // Goes through the armor setter, which reruns updateArmor.
                inventory.armor = app.manager.GameManager.table.createArmor(ArmorData.Category.Middle, 1, ItemData.ItemType.Armor, ItemData.Rarity.Common);
                inventory.items.Add(inventory.weapons[0]);
                inventory.items.Add(inventory.weapons[1]);
                inventory.items.Add(inventory.armor);
            }

            inventory.helm = null;
            inventory.boots = null;
            inventory.clearAccessory();
        }

        public void initialize()
        {
            // Fills potions to the current capacity rather than keeping the old count.
            inventory.portionCount = Singleton<SystemManager>.Instance.skillData.portionNum;

            inventory.killCount = 0;
            inventory.sEnemykillCount = 0;
            inventory.bosskillCount = 0;
        }

        public Sprite getSkillIcon(int index)
        {
            if (inventory == null) return null;

            WeaponData weapon = inventory.weapons[index];
            if (weapon == null) return null;

            // An arts icon is returned only once the weapon's category has an arts level of 1 or
            // more; artsLevel and Arts are both indexed by category.
            if(Singleton<SystemManager>.Instance.skillData.artsLevel[(int)(weapon.category)] >= 1)
            {
                return Singleton<InventoryManager>.Instance.Resource.Arts[(int)(weapon.category)];
            }

            return null;    // 覚えていない..
        }

        public void applyFavorite()
        {
            
        }

        private void Start()
        {
        }

        //ゲーム内アイテムを取得するリソースファイル
        [SerializeField]
        public InventoryResource Resource;
    }
}
