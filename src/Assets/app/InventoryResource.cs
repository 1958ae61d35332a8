/*
 * Asset, created from the Unity asset menu, listing item icon sprites by category, rarity and
 * type. The field initializers pre-size every list with null entries, mostly taking the count from
 * the related enum's Max. A fresh asset therefore already has one slot per index, and lookups by
 * index stay in range before any art is assigned. The nested IconList adds a per-rarity list
 * inside each category entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    // アイテムのアイコン一覧
    // 絵が無くても引けるように、各リストは参照される数だけ空(null)のスプライトで埋めておく
    [CreateAssetMenu(menuName = "Resource/InventoryResource", fileName = "InventoryResource")]
    public class InventoryResource : ScriptableObject
    {
        // レアリティ別のアイコン
        [System.Serializable]
        public class IconList
        {
            public List<Sprite> Items = blank((int)ItemData.Rarity.Max);
        }

        //武器カテゴリ別
        [SerializeField] public List<IconList> WeaponIcon = lists((int)WeaponData.Category.Max);
        //防具カテゴリ別
        [SerializeField] public List<IconList> ArmorIcon = lists((int)ArmorData.Category.Max);
        /// <summary>
        /// Helm and boots icons reuse the armor category count.
        /// </summary>
        [SerializeField] public List<IconList> HelmIcon = lists((int)ArmorData.Category.Max);
        [SerializeField] public List<IconList> BootsIcon = lists((int)ArmorData.Category.Max);
        //オーブ別
        [SerializeField] public List<Sprite> AccessoryIcon = blank((int)AccessoryData.Accessory.Max);
        //矢(レアリティ別)
        [SerializeField] public List<Sprite> Arrow = blank((int)ItemData.Rarity.Max);
        //アーツ(武器カテゴリ別)
        [SerializeField] public List<Sprite> Arts = blank((int)WeaponData.Category.Max);
        //空欄(アイテム種別)
        [SerializeField] public List<Sprite> EmptyIcon = blank(8);
        //回復(HP,MP)
        [SerializeField] public List<Sprite> HealIcon = blank(2);
        //素材
        [SerializeField] public List<Sprite> Materials = blank((int)Inventory.Material.Max);
        //ポーション(半分,全快)
        [SerializeField] public List<Sprite> PortionIcon = blank(2);
        //レアリティの星
        [SerializeField] public List<Sprite> Rarity = blank((int)ItemData.Rarity.Max);
        //宝箱(TreasureType別)
        [SerializeField] public List<Sprite> TreasureBoxIcon = blank(6);
        [SerializeField] public List<Sprite> TreasureBoxIconOpen = blank(6);

        /// <summary>
        /// Wrapping a new array gives count null elements rather than just capacity, so Count
        /// equals count.
        /// </summary>
        static List<Sprite> blank(int count) => new List<Sprite>(new Sprite[count]);

        static List<IconList> lists(int count)
        {
            var list = new List<IconList>();
            for (int i = 0; i < count; i++)
            {
                // Each slot gets its own IconList, so editing one category's icons never changes
                // another's.
                list.Add(new IconList());
            }
            return list;
        }
    }
}
