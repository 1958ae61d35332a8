/*
 * Describes an equippable orb: its kind is an Accessory value and its strength is its rarity. The
 * constructor and read both end in reloadIcon, which picks the icon and sets isRare from the kind.
 * textA turns the rarity into a "+N" label, and the offset it subtracts depends on isRare. read
 * and write store the kind after the base fields, followed by two zero ints as padding.
 */
using System.IO;
using UnityEngine;

namespace app
{
    // アクセサリ
    public class AccessoryData : ItemData
    {
        /// <summary>
        /// Several names share a value: NormalAccessory and Strength are both 0, and RareAccessory
        /// and Gold are both 6. A switch case on one name therefore also matches the other, and
        /// every value from 6 up counts as rare in reloadIcon.
        /// </summary>
        public enum Accessory
        {
            //S--ステータスＵＰ------------
            NormalAccessory = 0,
            Strength = 0,　　　//攻撃
            Defence,　　　　　 //防御
            Magic,　　　　　   //魔法
            Life,　　　　　　 //体力
            Agility,           //敏捷性
            Energy,            //エナジー

            //S--ピックアップ------------
            RareAccessory = 6,
            Gold = 6,　　　　　 //Gold
            Portion,　　　     //ポーション
            Exp,               //経験値

            //S--確定------------
            Drop,              //ドロップ系
            Elemental,         //何かに有効
            Wide,              //範囲攻撃
            Queen,             //クイーン用
            Ice,               //ICE
            Max,
        }
        public AccessoryData(ItemType type, Rarity rarity, Accessory accessory)
        {
            this.type = type;
            rarityRaw = rarity;

            this.accessory = accessory;

            // This needs Singleton<InventoryManager>.Instance.Resource to be set, because the icon
            // list is read from it here.
            reloadIcon();
        }

        public Accessory accessory { get; private set; } = Accessory.NormalAccessory;
        // アイコン
        public override Sprite sprite => _sprite;
        private Sprite _sprite;

        /// <summary>
        /// Worked example: an Epic (3) accessory of type Accessory (5) gives 3 - 5000 = -4997.
        /// </summary>
        public override int power => (int)rarityRaw - (int)type * 1000;

        public override string textA
        {
            get
            {
                // Rare kinds count from Rare: Rare shows nothing, Epic (3) shows "+1" and
                // Legendary (4) shows "+2". Ordinary kinds count from Common, so Uncommon (1)
                // shows "+1".
                if (this.isRare)
                {
                    if (rarityRaw == Rarity.Rare)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "+" + ((int)rarityRaw - 2).ToString();
                    }
                }
                else
                {
                    if ((int)rarityRaw == 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "+" + ((int)rarityRaw).ToString();
                    }
                }
            }
        }

        private bool isRare{ get; set; } = false;

        private void reloadIcon()
        {
            //状態に応じて、アイコンを変える
            if ((int)accessory >= Singleton<InventoryManager>.Instance.Resource.AccessoryIcon.Count)
            {
                _sprite = Singleton<InventoryManager>.Instance.Resource.AccessoryIcon[0];
            }
            else
            {
                _sprite = Singleton<InventoryManager>.Instance.Resource.AccessoryIcon[(int)accessory];
            }

            // レアかどうか..
            // 0~5 はレアではない
            isRare = (int)accessory >= (int)(Accessory.RareAccessory);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);

            accessory = (Accessory)reader.ReadInt32();

            // These two ints are read and discarded so the stream stays aligned with write, which
            // puts two zeros here.
            reader.ReadInt32();
            reader.ReadInt32();

            // This is recomputed because createItemData built the object with NormalAccessory, so
            // the icon and isRare still reflect that kind until now.
            reloadIcon();
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);

            writer.Write((int)accessory);
            writer.Write((int)0);
            writer.Write((int)0);
        }
    }
}
