/*
 * Describes a weapon: its category, level, attack value and a skill bit set, plus the text, icon
 * and price derived from them. Its save layout extends EquipmentData's: rarity, flags and the
 * durability block, then level, category, skills, attack and four zero ints. detail builds a name,
 * star and attack string once and keeps it in the text field for later calls.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace app
{
    public class WeaponData : EquipmentData
    {
        public static bool isRune(WeaponData.Category category)
        {
            // True for FireRune, ThunderRune and IceRune, which are values 7 to 9.
            return category >= WeaponData.Category.RuneStart && category <= WeaponData.Category.RuneEnd;
        }

        /// <summary>
        /// Aliases do not take new numbers: Ring3 equals IceRune (9), so Boomerang becomes 10 and
        /// Max becomes 11. Arrays indexed by category therefore need 11 entries.
        /// </summary>
        public enum Category
        {
            Bare,
            Sword,      // 剣
            Spear,      // 槍
            Dagger,     // 短剣
            Whip,       // 鞭
            Bow,        // 弓
            Hammer,     // ハンマー

            RuneStart,  // 武器スキルとしてのルーン
            FireRune = RuneStart,
            ThunderRune,
            IceRune,
            RuneEnd = IceRune,
            Ring1 = RuneStart,  // ルーンを指輪として数える範囲
            Ring3 = RuneEnd,

            Boomerang,  // ブーメラン

            Max,
        };
        public int level { get; set; } = 1;
        public Category category { get; set; } = Category.Sword;

        /// <summary>
        /// Each skill is one bit, so a weapon can hold several skills at once in skills.
        /// </summary>
        [System.Flags]
        public enum Skills
        {
            None = 0,
            Heavy = (1 << 0),
            Absorb = (1 << 1),
            Quick = (1 << 2),
            Curse = (1 << 3),
            Knockback = (1 << 4),

            Wide = (1 << 5),     // 攻撃範囲拡大
            Dual = (1 << 6),     // 二連撃
            Bomb = (1 << 7),     // 爆発
            Wave = (1 << 8),
            Penetrate = (1 << 9),  // 敵をすり抜けて飛んでいく

            Hard = (1 << 10),      // 耐久力が増加する
            Soft = (1 << 11),     // 耐久力が減少する

            Glass = (1 << 12),    // ダメージ増加、耐久力減少

            Blessing = (1 << 13), // 武器がやられると体力が回復する効果

            Curve = (1 << 14),    // 軌道がまがる

            Steal = (1 << 15),
            Heart = (1 << 16),    // ハート。攻撃時ハート。
            Ice = (1 << 17),
            Fire = (1 << 18),
            Thunder = (1 << 19),

            Half = (1 << 20),
        };

        public Skills skills { get; set; }

        public int arts { get; set; }

        // ゲーム表示用に受け取る名前 ex; '鉱石の槍'
        public string weaponName
        {
            get
            {
                if (this.category == Category.Boomerang)
                {
                    return TextManager.getText(TextManager.Category.System, 32);
                }
                else
                {
                    // Text ids start at 18 and follow the category, so Sword (1) uses 19;
                    // Boomerang is handled separately and uses 32 instead.
                    return TextManager.getText(TextManager.Category.System, 18 + (int)this.category);
                }
            }
        }

        /// <summary>
        /// Worked example: attack 35 on a Sword gives 35 - 1000 - 100 = -1065.
        /// </summary>
        public override int power => (int)attack - (int)type * 1000 - (int)category * 100;

        /// <summary>
        /// The icon is chosen by category first, then by rarity within that category's list.
        /// </summary>
        public override Sprite sprite => Singleton<InventoryManager>.Instance.Resource.WeaponIcon[(int)category].Items[(int)rarityRaw];

        public override bool isCursed => hasSkill(Skills.Curse);

        public override bool isBlessing => hasSkill(Skills.Blessing);

        /// <summary>
        /// When s holds several bits, this is true if any one of them is set.
        /// </summary>
        public bool hasSkill(Skills s) => (skills & s) != Skills.None;

        public void removeSkill(Skills s)
        {
            skills = skills & (~s);
        }

        public override string detail
        {
            get
            {
                // The first call stores the built string in text, and every later call returns
                // that stored string.
                if (string.IsNullOrEmpty(text) == false) return text;

                StringBuilder builder = AppString.build(weaponName);

                builder.Append('(');
                // The loop runs rarity + 1 times, so Common gives one star and Rare (2) gives
                // three.
                for (int value = 0; value <= (int)rarityRaw; value++)
                {
                    builder.Append('★');
                }
                builder.Append(')');
                
                builder.Append(TextManager.getText(TextManager.Category.System, 35)).Append(' ').Append((int)attack);
                text = builder.ToString();

                return text;
            }
        }

        public override uint price => (uint)app.manager.GameManager.table.getWeaponPrice(this);

        /// <summary>
        /// Stored as a float; textA, detail and power all truncate it to int.
        /// </summary>
        public float attack { get; set; } = 10;

        public override string textA => ((int)attack).ToString();
        
        public override string textB => string.Empty;

        public int attackSpeed
        {
            get
            {
                int num = 0;
                // Quick is checked first, so a weapon with both Quick and Heavy gets only the
                // Quick bonus. A Hammer's Quick bonus is 10 instead of 20.
                if (hasSkill(Skills.Quick))
                {
                    if (category == Category.Hammer)
                    {
                        num += 10;
                    }
                    else
                    {
                        num += 20;
                    }
                }
                else if (hasSkill(Skills.Heavy))
                {
                    num -= 20;
                }

                return num;
            }
        }

        public WeaponData()
        {
            type = ItemType.Weapon;
        }

        public override void read(BinaryReader reader)
        {
            // The base reads rarity, flags and the durability block first; the fields below must
            // follow in the same order write uses.
            base.read(reader);
            
            int readInt = reader.ReadInt32();
            level = readInt;

            category = (WeaponData.Category)reader.ReadInt32();
            skills = (WeaponData.Skills)reader.ReadInt32();
            attack = reader.ReadSingle();

            // Four padding ints are read and dropped, matching the four zeros that write puts
            // after attack.
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(level);
            writer.Write((int)category);
            writer.Write((int)skills);
            writer.Write(attack);

            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
        }
    }
}
