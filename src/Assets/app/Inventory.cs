/*
 * Holds one player's carried items, the equipment slots that point into that item list, potion and
 * kill counters, and a fixed table of material counts. Setting body gear through the armor, helm
 * and boots setters reruns updateArmor, and setAccessory reruns updateAccessory. Both methods
 * recompute their totals from scratch and then fire onInventoryParameterUpdated. Saving writes
 * each slot as an index into items, followed by the items themselves, so read must rebuild the
 * list before it can resolve the slots. Material counts are ushorts, clamped or capped at 65535.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace app
{
    public class Inventory {
        /// <summary>
        /// Reads the same material table as getMaterialNum, under the OldCoin entry.
        /// </summary>
        public int oldCoin => getMaterialNum(Inventory.Material.OldCoin);

        /// <summary>
        /// 素材所持数を取得...
        /// </summary>
        public ushort getMaterialNum(Material materialType) => materials[(int)materialType];

        /// <summary>
        /// 素材数を増加...
        /// </summary>
        public void addMaterial(Material materialType, int count)
        {
            // Summing in int before the clamp stops large or negative totals from wrapping: 65000
            // + 1000 clamps to 65535, and 5 - 10 gives 0.
            int num = materials[(int)materialType] + count;
            num = Mathf.Clamp(num, 0, 65535);
            materials[(int)materialType] = (ushort)num;
        }

        /// <summary>
        /// 素材が所持上限に達しているかどうか..
        /// </summary>
        public bool isMaxMaterial(Inventory.Material materialTYpe) => (int)materials[(int)materialTYpe] == (int)ushort.MaxValue;

        /// <summary>
        /// 素材を追加
        /// </summary>
        public void addMaterial(Inventory.Material materialType)
        {
            // At the cap the pickup is dropped without a log line or any change.
            if (!isMaxMaterial(materialType))
            {
                app.manager.GameManager manager = app.manager.GameManager.Instance;
                // The log text is looked up in the Material category at 2 plus the material's enum
                // value, so the text order must follow the enum.
                manager.pushBattleLog(TextManager.getText(TextManager.Category.Material, 2 + (int)(materialType)));

                materials[(int)materialType]++;
            }
        }

        /// <summary>
        /// インベントリの所持上限数..
        /// </summary>
        public int maxCount => Singleton<SystemManager>.Instance.skillData.inventory;
        /// <summary>
        /// 所持数がいっぱいか...。
        /// </summary>
        public bool isFull => items.Count >= this.maxCount;
        /// <summary>
        /// 所持数...。
        /// </summary>
        public int count => items.Count;

        /// <summary>
        /// These counters are saved with the inventory and reset to zero by
        /// InventoryManager.initialize.
        /// </summary>
        public int killCount { get; set; }
        public int sEnemykillCount { get; set; }
        public int bosskillCount { get; set; }

        /// <summary>
        /// This compares references, so only the very object placed in a slot counts; an
        /// equal-looking copy does not.
        /// </summary>
        public bool isEquipped(ItemData item)
        {
            for (int j = 0; j < weapons.Length; j++)
            {
                if (weapons[j] == item) return true;
            }
            for (int j = 0; j < armors.Length; j++)
            {
                if (armors[j] == item) return true;
            }
            for (int j = 0; j < accessories.Length; j++)
            {
                if (accessories[j] == item) return true;
            }

            return false;
        }

        /// <summary>
        /// These totals come from the three armor slots and are rebuilt by updateArmor; they stay
        /// zero until a slot is set.
        /// </summary>
        public int armorAttack { get; private set; }
        public int armorMagicAttack { get; private set; }
        public int armorDefence { get; private set; }
        public int moveSpeed { get; private set; }
        public float noDamageTime { get; private set; }
        /// <summary>
        /// These four orb rates start at 0 and hold bonuses added on top, unlike the orb rates
        /// further down, which start at 1 as multipliers.
        /// </summary>
        public float orbAgilityRate { get; set; }
        public float orbDropRate { get; set; }
        public float orbPortionRate { get; set; }
        public float orbAttackRangeRate { get; set; }
        /// <summary>
        /// Fired at the end of every updateArmor and updateAccessory, including the calls read
        /// makes while clearing.
        /// </summary>
        public System.Action onInventoryParameterUpdated { get; set; }

        /// <summary>
        /// オーブで増加するパラメータを更新する...
        /// </summary>
        public void updateAccessory()
        {
            // Every rate is reset before summing, so calling this twice gives the same result
            // rather than doubling the bonuses.
            orbAttackRate = 1;
            orbDefenceRate = 1;
            orbMagicAttackRate = 1;
            orbHPRate = 1;
            orbAgilityRate = 0;
            orbMPRate = 1;
            orbCoinRate = 1;
            orbPortionRate = 0;
            orbExpRate = 1;
            orbElementRate = 1;
            orbAttackRangeRate = 0;
            orbDropRate = 0;
            orbShieldRate = 1;

            MasterTable table = app.manager.GameManager.table;
            for (int i = 0; i < accessories.Length; i++)
            {
                AccessoryData accessory = accessories[i];
                if (accessory == null)
                {
                    continue;
                }

                // Table values are percentages: a value of 15 becomes 0.15, so one such attack orb
                // makes orbAttackRate 1.15 and two make it 1.30.
                float param = table.getAccessoryParameter(accessory.accessory, accessory.rarityRaw) * 0.01f;
                switch (accessory.accessory)
                {
                    // NormalAccessory shares 0 with Strength, so this case handles attack orbs.
                    case AccessoryData.Accessory.NormalAccessory:
                        orbAttackRate += param;
                        break;
                    case AccessoryData.Accessory.Defence:
                        orbDefenceRate += param;
                        break;
                    case AccessoryData.Accessory.Agility:
                        orbAgilityRate += param;
                        break;
                    case AccessoryData.Accessory.Magic:
                        orbMagicAttackRate += param;
                        break;
                    case AccessoryData.Accessory.Life:
                        orbHPRate += param;
                        break;
                    case AccessoryData.Accessory.Energy:
                        orbMPRate += param;
                        break;
                    // RareAccessory shares 6 with Gold, so this case handles coin orbs.
                    case AccessoryData.Accessory.RareAccessory:
                        orbCoinRate += param;
                        break;
                    case AccessoryData.Accessory.Exp:
                        orbExpRate += param;
                        break;
                    case AccessoryData.Accessory.Portion:
                        orbPortionRate += param;
                        break;
                    case AccessoryData.Accessory.Elemental:
                        orbElementRate += param;
                        break;
                    case AccessoryData.Accessory.Drop:
                        orbDropRate += param;
                        break;
                    case AccessoryData.Accessory.Wide:
                        orbAttackRangeRate += param;
                        break;
                    case AccessoryData.Accessory.Ice:
                        // This case subtracts: a param of 0.2 leaves orbShieldRate at 0.8.
                        orbShieldRate -= param;
                        break;
                    case AccessoryData.Accessory.Queen:
                        //すべてのステータスが上昇
                        orbAttackRate += param;
                        orbDefenceRate += param;
                        orbMagicAttackRate += param;
                        orbHPRate += param;
                        orbMPRate += param;
                        // The agility bonus here comes from rarity, not the table: Legendary (4)
                        // minus Rare (2) gives 2, which adds 0.02.
                        orbAgilityRate += (accessory.rarityRaw - ItemData.Rarity.Rare) * 0.01f;
                        break;
                }
            }

            onInventoryParameterUpdated?.Invoke();
        }
        
        /// <summary>
        /// Sums stats over all armor slots and skips empty ones. Each piece with NoDamagePlus adds
        /// 4 to noDamageTime, so two such pieces give 8.
        /// </summary>
        private void updateArmor()
        {
            moveSpeed = 0;
            armorDefence = 0;
            armorMagicAttack = 0;
            armorAttack = 0;
            noDamageTime = 0;

            for (int i = 0; i < armors.Length; i++)
            {
                if (armors[i] != null)
                {
                    moveSpeed += armors[i].moveSpeed;
                    armorDefence += armors[i].defence;
                    armorMagicAttack += armors[i].magicAttack;
                    armorAttack += armors[i].attack;
                    if (armors[i].hasSkill(ArmorData.Skills.NoDamagePlus))
                    {
                        noDamageTime += 4;
                    }
                }
            }

                onInventoryParameterUpdated?.Invoke();
        }

        public int portionCount { get; set; }
        /// <summary>
        /// The count is full once it reaches the potion capacity taken from the skill data.
        /// </summary>
        public bool isMaxPortion => portionCount >= Singleton<SystemManager>.Instance.skillData.portionNum;

        public void read(BinaryReader reader)
        {
            // Everything is emptied and both totals are recomputed first. A slot whose saved index
            // is negative then stays empty, and the orb and armor values start from their base.
            items.Clear();
            System.Array.Clear(weapons, 0, weapons.Length);
            System.Array.Clear(armors, 0, armors.Length);
            clearAccessory();
            updateArmor();
            updateAccessory();

            // Header layout is eight slot indices (two weapons, armor, helm, boots, three
            // accessories) and then the potion count, all int32, in the same order write uses.
            int weapon0Index = reader.ReadInt32();
            int weapon1Index = reader.ReadInt32();
            int armorIndex = reader.ReadInt32();
            int helmIndex = reader.ReadInt32();
            int bootsIndex = reader.ReadInt32();
            int accessory0Index = reader.ReadInt32();
            int accessory1Index = reader.ReadInt32();
            int accessory2Index = reader.ReadInt32();
            portionCount = reader.ReadInt32();

            int itemCount = reader.ReadInt32();
            for (int i = 0; i < itemCount; i++)
            {
                // Each entry is an int type followed by that item's own fields; the type picks the
                // class to build before that object's read runs.
                ItemData item = ItemData.createItemData((ItemData.ItemType)reader.ReadInt32());
                item.read(reader);
                // Items are added through addItem, so the maxCount capacity check applies to
                // loaded items too.
                addItem(item);
            }

            // A negative index means an empty slot. An index past the loaded list leaves the slot
            // empty and logs an error. The cast assumes the item at that index has the matching
            // class.
            if (weapon0Index >= 0)
            {
                if (weapon0Index < items.Count)
                {
                    weapons[0] = (WeaponData)items[weapon0Index];
                }
                else
                {
                    weapons[0] = null;
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (weapon1Index >= 0)
            {
                if (weapon1Index < items.Count)
                {
                    weapons[1] = (WeaponData)items[weapon1Index];
                }
                else
                {
                    weapons[1] = null;
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (armorIndex >= 0)
            {
                if (armorIndex < items.Count)
                {
                    // Goes through the setter, so updateArmor runs for each body slot as it is
                    // resolved.
                    armor = (ArmorData)items[armorIndex];
                }
                else
                {
                    armor = null;
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (helmIndex >= 0)
            {
                if (helmIndex < items.Count)
                {
                    helm = (ArmorData)items[helmIndex];
                }
                else
                {
                    helm = null;
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (bootsIndex >= 0)
            {
                if (bootsIndex < items.Count)
                {
                    boots = (ArmorData)items[bootsIndex];
                }
                else
                {
                    boots = null;
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (accessory0Index >= 0)
            {
                if (accessory0Index < items.Count)
                {
                    // setAccessory reruns updateAccessory, so the orb rates reflect each accessory
                    // as it is placed.
                    setAccessory(0, (AccessoryData)items[accessory0Index]);
                }
                else
                {
                    setAccessory(0, null);
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (accessory1Index >= 0)
            {
                if (accessory1Index < items.Count)
                {
                    setAccessory(1, (AccessoryData)items[accessory1Index]);
                }
                else
                {
                    setAccessory(1, null);
                    Debug.LogError("不正なインデックスです");
                }
            }
            if (accessory2Index >= 0)
            {
                if (accessory2Index < items.Count)
                {
                    setAccessory(2, (AccessoryData)items[accessory2Index]);

                }
                else
                {
                    setAccessory(2, null);
                    Debug.LogError("不正なインデックスです");
                }
            }

            // Kill counters come after the items, then all 64 material counts (Material.Max). The
            // loop length fixes the save size no matter how many materials are named.
            killCount = reader.ReadInt32();
            sEnemykillCount = reader.ReadInt32();
            bosskillCount = reader.ReadInt32();

            for (int i = 0; i < (int)Material.Max; i++)
            {
                materials[i] = reader.ReadUInt16();
            }
        }

        /// <summary>
        /// Mirrors read field for field, so any change to one side must be made on the other as
        /// well.
        /// </summary>
        public void write(BinaryWriter writer)
        {
            writer.Write(getIndex(weapons[0]));
            writer.Write(getIndex(weapons[1]));
            writer.Write(getIndex(armor));
            writer.Write(getIndex(helm));
            writer.Write(getIndex(boots));
            writer.Write(getIndex(accessories[0]));
            writer.Write(getIndex(accessories[1]));
            writer.Write(getIndex(accessories[2]));
            writer.Write(portionCount);

            writer.Write(items.Count);
            foreach (var item in items)
            {
                writer.Write((int)item.type);
                item.write(writer);
            }
            writer.Write(killCount);
            writer.Write(sEnemykillCount);
            writer.Write(bosskillCount);

            for (int i = 0; i < (int)Material.Max; i++)
            {
                writer.Write(materials[i]);
            }
        }

        /// <summary>
        /// A linear search by reference that returns -1 when no entry matches, which read treats as
        /// an empty slot. Saved slot indices therefore rely on items keeping its order between
        /// write and read.
        /// </summary>
        private int getIndex(ItemData item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == item)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Clears every slot holding this object and then drops it from the list. The slots are
        /// cleared through the arrays rather than the setters, so both totals are recomputed
        /// explicitly at the end.
        /// </summary>
        public void removeItem(ItemData item)
        {
            for(int i = 0; i < weapons.Length; i++)
            {
                if(weapons[i] == item)
                {
                    weapons[i] = null;
                }
            }
            for (int i = 0; i < armors.Length; i++)
            {
                if (armors[i] == item)
                {
                    armors[i] = null;
                }
            }
            
            for (int i = 0; i < accessories.Length; i++)
            {
                if(accessories[i] == item)
                {
                    accessories[i] = null;
                }
            }

            items.Remove(item);

            updateArmor();
            updateAccessory();
        }

        /// <summary>
        /// Two weapon slots. Writing to this array directly reruns no update, and no weapon totals
        /// are kept here.
        /// </summary>
        public WeaponData[] weapons { get; set; } = new WeaponData[2];
        /// <summary>
        /// armor, helm and boots are fixed names for armors[0], armors[1] and armors[2].
        /// </summary>
        public ArmorData armor
        {
            get => armors[0];
            set
            {
                armors[0] = value;
                updateArmor();
            }
        }
        public ArmorData helm
        {
            get => armors[1];
            set
            {
                armors[1] = value;
                updateArmor();
            }
        }
        public ArmorData boots
        {
            get => armors[2];
            set
            {
                armors[2] = value;
                updateArmor();
            }
        }
        public ArmorData[] armors { get; set; } = new ArmorData[3];

        public AccessoryData getAccessory(int index) => accessories[index];
        public AccessoryData.Accessory getAccessoryCategory(int index)
        {
            AccessoryData data = accessories[index];
            // Max stands for an empty slot here.
            return (data == null) ? AccessoryData.Accessory.Max : data.accessory;
        }
        /// <summary>
        /// Valid indices are 0 to 2. Each call reruns updateAccessory, so the orb rates follow the
        /// change at once.
        /// </summary>
        public void setAccessory(int index, AccessoryData data)
        {
            accessories[index] = data;

            updateAccessory();
        }

        /// <summary>
        /// Leaves the orb rates as they were; a caller that needs fresh rates must run
        /// updateAccessory, as read does.
        /// </summary>
        public void clearAccessory()
        {
            for (int i = 0; i < accessories.Length; i++)
            {
                accessories[i] = null;
            }
        }

        public List<ItemData> items { get; private set; } = new List<ItemData>();
        /// <summary>
        /// Three accessory slots, reached only through getAccessory, getAccessoryCategory,
        /// setAccessory and clearAccessory.
        /// </summary>
        private AccessoryData[] accessories { get; set; } = new AccessoryData[3];

        /// <summary>
        /// Multipliers that start at 1; updateAccessory adds the orb bonuses to them, or subtracts
        /// in the Ice case.
        /// </summary>
        public float orbAttackRate { get; set; } = 1;
        public float orbDefenceRate { get; set; } = 1;
        public float orbMagicAttackRate { get; set; } = 1;
        public float orbHPRate { get; set; } = 1;
        public float orbMPRate { get; set; } = 1;
        public float orbCoinRate { get; set; } = 1;
        public float orbExpRate { get; set; } = 1;
        public float orbElementRate { get; set; } = 1;
        public float orbShieldRate { get; set; } = 1;

        /// <summary>
        /// An empty slot gives 0 attack; getWeaponAttackSpeed below does the same for speed.
        /// </summary>
        public float getWeaponAttack(int weaponIndex)
        {
            WeaponData data = weapons[weaponIndex];
            return (data == null) ? (0.0f) : (data.attack);
        }

        public int getWeaponAttackSpeed(int weaponIndex)
        {
            WeaponData data = weapons[weaponIndex];
            return (data == null) ? (0) : (data.attackSpeed);
        }

        public bool hasWeaponSkills(app.WeaponData.Skills skill, int weaponIndex)
        {
            WeaponData data = weapons[weaponIndex];
            return data != null && data.hasSkill(skill);
        }

        public WeaponData.Skills getWeaponSkills(int weaponIndex)
        {
            WeaponData data = weapons[weaponIndex];
            return data == null ? (WeaponData.Skills.None) : (data.skills);
        }

        /// <summary>
        /// Checks only the body armor slot, so skills on the helm or boots are not seen here.
        /// </summary>
        public bool hasArmorSkills(ArmorData.Skills skill)
        {
            return armor != null && armor.hasSkill(skill);
        }

        /// <summary>
        /// An empty slot reports Bare.
        /// </summary>
        public WeaponData.Category getWeaponCategory(int weaponIndex)
        {
            WeaponData data = weapons[weaponIndex];
            return (data == null) ? (WeaponData.Category.Bare) : (data.category);
        }

        public WeaponData getWeapon(int weaponIndex) => weapons[weaponIndex];

        public bool isNearWeaponBreak(int weaponIndex)
        {
            var data = weapons[weaponIndex];
            if (data == null) return false;
            
            // Worked example: 20 of 100 gives 0.2 and counts as near breaking, while 21 of 100
            // does not.
            return (float)data.durability / data.maxDurability <= 0.2f;     // 20パーセント以下
        }

        /// <summary>
        /// Returns true when the hit breaks the weapon; the weapon is then removed from both items
        /// and its slot. An empty slot returns false.
        /// </summary>
        public bool subWeaponDurability(int sub, int weaponIndex)
        {
            WeaponData weapon = weapons[weaponIndex];
            if (subDurability(weapon, sub))
            {
                items.Remove(weapon);
                weapons[weaponIndex] = null;
                return true;
            }

            return false;
        }

        public int getWeaponDurability(int weaponIndex)
        {
            if (weapons[weaponIndex] == null) return 0;

            return weapons[weaponIndex].durability;
        }

        /// <summary>
        /// Returns false for null; otherwise it lowers durability and reports whether the value is
        /// now at or below zero.
        /// </summary>
        private bool subDurability(EquipmentData equip, int sub)
        {
            if (equip == null) return false;

            equip.subDurability(sub);

            return equip.isBroken;
        }

        /// <summary>
        /// Refuses and returns false once count reaches maxCount.
        /// </summary>
        public bool addItem(ItemData i)
        {
            if (isFull)
            {
                return false;
            }

            items.Add(i);

            return true;
        }
        #region 素材
        /// <summary>
        /// Values index the materials table and the saved counts, so reordering members changes
        /// which count each saved entry means. Num follows the named materials, and Max fixes the
        /// array size at 64.
        /// </summary>
        public enum Material : int
        {
            Strength1,
            Strength2,
            Strength3,

            Defence1,
            Defence2,
            Defence3,

            Magic1,
            Magic2,
            Magic3,

            Life1,
            Life2,
            Life3,

            Agility1,
            Agility2,
            Agility3,

            Energy1,
            Energy2,
            Energy3,

            Earth1,
            Earth2,

            Forest1,
            Forest2,

            Dark1,
            Dark2,

            Ancient1,
            Ancient2,

            Water1,
            Water2,

            Fire1,
            Fire2,

            Queen1,
            Queen2,

            Material1,
            Material2,
            Material3,
            Material4,
            Material5,
            Material6,
            Material7,
            Material8,

            OldCoin,

            Ice1,
            Ice2,

            Evil1,
            Evil2,

            Num,

            Max = 64,
            IronOre = Material1,    // 鍛冶で使う素材の先頭(別名なので最後に置き、他の値を変えない)
        }

        /// <summary>
        /// One count per Material value below Max, which covers every named material and leaves
        /// spare room up to 64.
        /// </summary>
        private ushort[] materials { get; } = new ushort[(int)Material.Max];
        #endregion
    }
}
