/*
 * Base class for every carried thing: it holds the item type, the rarity and a flags word, and
 * defines the virtual display, price and save hooks that subclasses override. createItemData
 * builds an empty object of the right class from a saved type. That object's read then fills in
 * the rest, starting with the base rarity and flags. PortionData is a consumable whose text, icon
 * and price are fixed by its Half or Full type.
 */
using System.IO;
using UnityEngine;

namespace app
{
    // アイテム データクラス..
    // アイテムを生成、アイテムの情報、アイテムの効果等を記述する.
    public class ItemData
    {
        /// <summary>アーツ（武器種ごとの技）の種類。並びは WeaponData.Category と同じ</summary>
        public enum ArtsType { Bare, Sword, Spear, Dagger, Whip, Bow, Hammer, FireRune, ThunderRune, IceRune, Boomerang }

        /// <summary>
        /// The constructor arguments here are placeholders that read overwrites. Consumable and any
        /// unknown type are logged and give null.
        /// </summary>
        public static ItemData createItemData(ItemType type)
        {
            switch (type)
            {
                case ItemType.Weapon:
                    return new WeaponData();
                case ItemType.Armor:
                    return new ArmorData(type, Rarity.Common, ArmorData.Category.Middle);
                case ItemType.Helm:
                    return new ArmorData(type, Rarity.Common, ArmorData.Category.Middle);
                case ItemType.Boots:
                    return new ArmorData(type, Rarity.Common, ArmorData.Category.Middle);
                case ItemType.Accessory:
                    return new AccessoryData(type, Rarity.Common, AccessoryData.Accessory.NormalAccessory);
                default:
                    Debug.Log("Invalid item type." + type);
                    return null;
            }
        }
        
        public ItemType type { get; set; } = ItemType.Weapon;
        public enum ItemType : int
        {
            Consumable = 0,
            Weapon,
            Armor,
            Helm,
            Boots,
            Accessory,
            None = 100,
        };

        /// <summary>
        /// Accessory and Consumable do not count as equipment here.
        /// </summary>
        public bool isEquipment
          => type == ItemType.Armor ||
             type == ItemType.Boots ||
             type == ItemType.Helm ||
             type == ItemType.Weapon;

        public Rarity rarityRaw { get; set; }
        /// <summary>
        /// Rarities above Legendary share its icon: Legendary_3 (6) shows as Legendary (4).
        /// </summary>
        public Rarity rarityIcon => (rarityRaw >= Rarity.Legendary) ? Rarity.Legendary : rarityRaw;

        public enum Rarity : int
        {
            Common = 0,
            Uncommon = 1,
            Rare = 2,
            Epic = 3,
            Legendary = 4,
            Legendary_2 = 5,
            Legendary_3 = 6,
            Max = 7,
        }

        public virtual string textA { get; }
        public virtual string textB { get; }
        public virtual string detail { get; }
        public virtual Sprite sprite { get; }
        public virtual int power { get; }
        
        public virtual bool isCursed { get; }
        public virtual bool isBlessing { get; }
        
        public int flags { get; set; }

        public bool isLocked
        {
            // Bit 0 of flags is the lock; the setter changes only that bit and keeps the others.
            get => (flags & 1) != 0;
            set
            {
                if (value)
                {
                    flags |= 1;
                }
                else
                {
                    flags &= ~1;
                }
            }
        }
        
        /// <summary>
        /// Base save layout is rarity then flags, both int32. Subclasses call this first and then
        /// append their own fields, so the base fields always come first in the stream.
        /// </summary>
        public virtual void read(System.IO.BinaryReader reader)
        {
            rarityRaw = (app.ItemData.Rarity)reader.ReadInt32();
            flags = reader.ReadInt32();
        }

        public virtual void write(System.IO.BinaryWriter writer)
        {
            writer.Write((int)rarityRaw);
            writer.Write(flags);
        }

        public virtual void recovery()
        {
            //do nothing
        }
        
        public virtual uint price { get; }

        /// <summary>
        /// Uses integer division, so a price of 301 gives 150 before max(1) is applied.
        /// </summary>
        public uint halfPrice => (price / 2).max(1);
    }

    public class PortionData : ItemData
    {

        public enum Type : int
        {
            Half = 0,
            Full,
        };

        public Type portionType { get; set; }
        public override string detail
        {
            get
            {
                if (portionType == Type.Full)
                    return "体力100%回復";
                else
                {
                    return "体力50%回復";
                }
            }
        }

        public override Sprite sprite
        {
            get
            {
                // The icon index is the portion type, so PortionIcon needs an entry for both Half
                // and Full.
                return Singleton<InventoryManager>.Instance.Resource.PortionIcon[(int)portionType];
            }
        }

        public override uint price
        {
            get
            {
                // Full costs 500 and Half costs 300, matching the 100% and 50% recovery texts
                // above.
                if (portionType == Type.Full)
                    return 500;
                else
                {
                    return 300;
                }
            }
        }
    }
}
