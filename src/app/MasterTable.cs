/*
 * Turns levels, rarities, seeds and drop levels into the game's numbers: growth curves for the
 * player and enemies, equipment stats, prices, drop contents, pet values, skill costs, village
 * prices and the stage table. Instance methods read MasterTableResource for curve constants and
 * DifficultySettingResource for global multipliers, while the static tables are built once when
 * the type is initialized. Drop generation makes a System.Random from the seed passed in and draws
 * from it in a fixed order through randomEquipment, rollRarity and related helpers, so the same
 * seed and arguments give the same result. Changing the number or order of draws changes what
 * every existing seed produces.
 */
using System.Collections.Generic;
using UnityEngine;
using app.manager;
using GameDef;

namespace app
{
    /// <summary>
    /// ゲームの数値表と計算式(経験値、体力、ダメージ、防御、速度、値段、スキル、ペット、ステージ、ドロップ)
    /// 成長曲線は MasterTableResource、全体の倍率は DifficultySettingResource から取る。
    /// 乱数の種を受け取る生成は System.Random(seed) で行い、同じ種からは同じ結果になる
    /// </summary>
    public class MasterTable
    {
        MasterTableResource resource { get; }
        DifficultySettingResource difficulty { get; }

        /// <summary>
        /// A null resource is replaced by a fresh instance, so difficulty multipliers fall back to
        /// the 1.0 defaults set in DifficultySettingResource.
        /// </summary>
        public MasterTable(MasterTableResource resource, DifficultySettingResource difficulty)
        {
            this.resource = resource != null ? resource : ScriptableObject.CreateInstance<MasterTableResource>();
            this.difficulty = difficulty != null ? difficulty : ScriptableObject.CreateInstance<DifficultySettingResource>();
        }

        #region 成長曲線
        // base * rate^(level-1) + levelRate * (level-1)。指数の伸びはEndingLevelまでで、その先は直線
        float curve(int level, float b, float rate, float levelRate)
        {
            // Levels below 1 count as level 1, so l is never negative.
            int l = Mathf.Max(level, 1) - 1;
            // Example: base 10, rate 1.1, levelRate 2 at level 3 with a larger EndingLevel gives
            // 10 × 1.21 + 4 = 16.1; past EndingLevel only the linear part keeps growing.
            return b * Mathf.Pow(rate, Mathf.Min(l, resource.EndingLevel - 1)) + levelRate * l;
        }

        //そのレベルから次のレベルまでに必要な経験値(PlayerFixExpValueで頭打ち)
        float expStep(int level)
        {
            // Example: ExpBase 10 and ExpRate 2 give 10, 20, 40 for levels 1, 2, 3 until
            // PlayerFixExpValue caps each step.
            return Mathf.Min(resource.ExpBase * Mathf.Pow(resource.ExpRate, Mathf.Max(level, 1) - 1), resource.PlayerFixExpValue);
        }

        //レベル(level+1)になるのに必要な累計経験値
        public long getExp(int level)
        {
            // Summed in double and truncated to long; with the example steps above getExp(2) is
            // 30, and a level of 0 or less gives 0.
            double sum = 0;
            for (int i = 1; i <= level; i++)
            {
                sum += expStep(i);
            }
            return (long)sum;
        }

        public float getHP(int level) => curve(level, resource.PlayerHPBase, resource.PlayerHPRate, resource.PlayerHPLevelRate);

        //プレイヤーの攻撃力(武器攻撃力+防具攻撃力を10で1倍)
        public float getDamage(int level, float weaponAttack, float armorAttack, float rate)
        {
            // The player's base power follows the same curve shape as HP.
            float power = curve(level, resource.PlayerAttackBase, resource.PlayerAttackRate, resource.PlayerAttackLevelRate);
            // Example: power 10 with weapon 8 and armor 2 gives 10 × 10 × 0.1 = 10 before rate;
            // results never go below 1.
            return Mathf.Max(1.0f, power * (weaponAttack + armorAttack) * 0.1f * rate);
        }

        //表示用の武器攻撃力
        public int getWeaponAttack(float weaponAttack, int armorAttack, float rate) => (int)((weaponAttack + armorAttack) * rate);

        //表示用の防御力
        public int getArmorDefence(int armorDefence, float rate) => (int)(armorDefence * rate);

        //防具で減らした後のダメージ
        public float getArmor(float damage, int armorDefence, float rate)
        {
            // Negative defence counts as 0.
            float defence = Mathf.Max(0, armorDefence * rate);
            // Each 100 defence adds one more share of reduction; e.g. damage 50 against defence
            // 100 gives 50 × 100 / 200 = 25, never below 1.
            return Mathf.Max(1.0f, damage * 100.0f / (100.0f + defence));
        }

        //移動速度(ピクセル/フレーム) moveSpeedは防具の重さ(-%)、agilityRateは敏捷オーブ(+1で+100%)
        public float getSpeed(int moveSpeed, float agilityRate)
        {
            // Example: moveSpeed -20 and agilityRate 0.5 give (100 - 20 + 50) × 0.01 = 1.3, times
            // 1.2 is 1.56; the factor never drops below 0.3, so the speed floor is 0.36.
            return 1.2f * Mathf.Max(0.3f, (100 + moveSpeed + 100 * agilityRate) * 0.01f);
        }

        /// <summary>
        /// Truncated to int after both multipliers and never below 1.
        /// </summary>
        public int getEnemyHP(int level, float rate)
            => Mathf.Max(1, (int)(curve(level, resource.EnemyHpBase, resource.EnemyHpRate, resource.EnemyHpLevelRate) * rate * difficulty.EnemyHPRate));

        /// <summary>
        /// Same curve as HP with the attack constants, scaled by the difficulty's EnemyAttackRate.
        /// </summary>
        public float getEnemyAttack(int level)
            => curve(level, resource.EnemyAttackBase, resource.EnemyAttackRate, resource.EnemyAttackLevelRate) * difficulty.EnemyAttackRate;

        //敵の経験値はEnemyFixExpValueのレベルで頭打ち
        public float getEnemyExp(int level)
            => resource.EnemyExpBase * Mathf.Pow(resource.EnemyExpRate, Mathf.Min(Mathf.Max(level, 1), resource.EnemyFixExpValue) - 1) * difficulty.EnemyExpRate;
        #endregion

        #region 装備
        //オーブの効果(%)
        public float getAccessoryParameter(AccessoryData.Accessory accessory, ItemData.Rarity rarity)
        {
            // Accessories whose value is below RareAccessory give (rarity value + 1) × 5, so
            // rarity value 2 gives 15.
            if (accessory < AccessoryData.Accessory.RareAccessory)
            {
                return ((int)rarity + 1) * 5;
            }
            // The others give (rarity value - 1) × 10, at least 10; rarity value 4 gives 30.
            return Mathf.Max(1, (int)rarity - 1) * 10;
        }

        /// <summary>
        /// Multipliers indexed by weapon category value; categories past the end use the last
        /// entry.
        /// </summary>
        static readonly float[] weaponPower = { 0.5f, 1.0f, 1.1f, 0.8f, 0.9f, 0.9f, 1.3f, 1.0f, 1.0f, 1.0f, 0.9f };

        public WeaponData createWeapon(WeaponData.Category category, int level, ItemData.Rarity rarity)
        {
            level = Mathf.Max(level, 1);
            var w = new WeaponData();
            w.category = category;
            w.level = level;
            w.baseLevel = level;
            w.rarityRaw = rarity;
            // Example: level 5, power 1.0 and rarity value 2 give 18 × 1.0 × 1.3 = 23.4, rounded
            // to 23.
            w.attack = Mathf.Round((10 + 2 * (level - 1)) * weaponPower[Mathf.Clamp((int)category, 0, weaponPower.Length - 1)] * (1 + 0.15f * (int)rarity));
            // Durability grows by 1000 per rarity step from 4000.
            w.maxDurability = w.durability = 4000 + 1000 * (int)rarity;
            return w;
        }

        /// <summary>
        /// Indexed by armor category value with no clamp, so categories 0 to 3 are the ones
        /// covered.
        /// </summary>
        static readonly float[] armorPower = { 0.0f, 0.6f, 1.0f, 1.5f };

        public ArmorData createArmor(ArmorData.Category category, int level, ItemData.ItemType type, ItemData.Rarity rarity)
        {
            level = Mathf.Max(level, 1);
            var a = new ArmorData(type, rarity, category);
            a.level = level;
            a.baseLevel = level;
            // Item types other than Armor get half the defence.
            float part = type == ItemData.ItemType.Armor ? 1.0f : 0.5f;
            // Example: level 6, a category with multiplier 1.0, type Armor and rarity value 0 give
            // 10 × 1.0 × 1.0 × 1.0 = 10.
            a.defence = Mathf.RoundToInt((4 + level) * armorPower[(int)category] * part * (1 + 0.15f * (int)rarity));
            if (rarity >= ItemData.Rarity.Rare)
            {
                // Rare and above gain attack with integer division; rarity value 3 at level 25
                // gives 2 × 25 / 10 = 5.
                a.attack = ((int)rarity - 1) * level / 10;
                a.magicAttack = ((int)rarity - 1) * level / 10;
            }
            a.maxDurability = a.durability = 4000 + 1000 * (int)rarity;
            return a;
        }

        /// <summary>
        /// Example: level 5, rarity value 1 and 2 forges give 150 × 2 × 1.4 = 420; the cast to uint
        /// drops any fraction.
        /// </summary>
        public uint getWeaponPrice(WeaponData w) => (uint)((50 + 20 * w.level) * (1 + (int)w.rarityRaw) * (1 + w.forgeCount * 0.2f));

        /// <summary>
        /// Same shape as the weapon price with lower constants; level 5, rarity value 1 and no
        /// forges give 120 × 2 = 240.
        /// </summary>
        public uint getArmorPrice(ArmorData a) => (uint)((40 + 16 * a.level) * (1 + (int)a.rarityRaw) * (1 + a.forgeCount * 0.2f));

        //鍛冶の値段 [0]:コイン、[1..3]:鉱石(Material1..3)の数
        public static void getForgePrice(int baseLevel, int forgeCount, int[] price)
        {
            // Example: baseLevel 25 and forgeCount 2 give 1050 coins, 3 of ore 1, 2 of ore 2 and 0
            // of ore 3; the array needs at least four entries.
            price[0] = (100 + 10 * baseLevel) * (forgeCount + 1);
            price[1] = 1 + forgeCount;
            price[2] = baseLevel >= 20 ? forgeCount : 0;
            price[3] = baseLevel >= 40 ? forgeCount / 2 : 0;
        }
        #endregion

        #region ドロップ
        /// <summary>
        /// The order matters: materials compares values with &gt;=, and weaponCategories sends
        /// AllWeapon, MaterialA and MaterialB to the full weapon list.
        /// </summary>
        public enum DropLevel
        {
            AllWeapon,  //すべての武器(制限なし)
            WepA,       //基本の武器だけ
            WepB,       //武器の種類が増える
            MaterialA,  //素材(下位)が出る
            MaterialB,  //素材(上位)も出る
        }

        static readonly WeaponData.Category[] weaponsA = { WeaponData.Category.Sword, WeaponData.Category.Spear, WeaponData.Category.Bow };
        static readonly WeaponData.Category[] weaponsB = {
            WeaponData.Category.Sword, WeaponData.Category.Spear, WeaponData.Category.Dagger,
            WeaponData.Category.Whip, WeaponData.Category.Bow, WeaponData.Category.Hammer };
        static readonly WeaponData.Category[] weaponsAll = {
            WeaponData.Category.Sword, WeaponData.Category.Spear, WeaponData.Category.Dagger,
            WeaponData.Category.Whip, WeaponData.Category.Bow, WeaponData.Category.Hammer,
            WeaponData.Category.FireRune, WeaponData.Category.ThunderRune, WeaponData.Category.IceRune,
            WeaponData.Category.Boomerang };

        /// <summary>
        /// Any drop level other than WepA and WepB gets every weapon category.
        /// </summary>
        static WeaponData.Category[] weaponCategories(DropLevel dropLevel)
        {
            switch (dropLevel)
            {
                case DropLevel.WepA: return weaponsA;
                case DropLevel.WepB: return weaponsB;
                default: return weaponsAll;
            }
        }

        //拾える素材(鉱石と、オーブ強化の素材)
        static List<Inventory.Material> materials(DropLevel dropLevel)
        {
            // Ores 1 and 2 are always possible; AllWeapon, WepA and WepB add nothing more.
            var list = new List<Inventory.Material> { Inventory.Material.Material1, Inventory.Material.Material2 };
            if (dropLevel >= DropLevel.MaterialA)
            {
                list.Add(Inventory.Material.Material3);
                // Steps of 3 through the enum from Strength1 to Energy1, so it depends on those
                // members being three values apart.
                for (var m = Inventory.Material.Strength1; m <= Inventory.Material.Energy1; m += 3) list.Add(m);
            }
            // MaterialB also passes the MaterialA test above, so it adds to that list rather than
            // replacing it.
            if (dropLevel >= DropLevel.MaterialB)
            {
                list.Add(Inventory.Material.Material4);
                for (var m = Inventory.Material.Strength2; m <= Inventory.Material.Energy2; m += 3) list.Add(m);
            }
            return list;
        }

        //rateはオーブの「ドロップ」効果(0.1で+10%)。小さい値ほどレア
        static ItemData.Rarity rollRarity(System.Random r, ItemData.Rarity min, ItemData.Rarity max, float rate)
        {
            // A larger rate shrinks v and makes rarer results likelier. With rate 1, v is below
            // 0.5, so Common can only come from min, and Legendary rises from 1% to 2%.
            double v = r.NextDouble() / (1.0 + Mathf.Max(0, rate));
            var rarity = v < 0.01 ? ItemData.Rarity.Legendary
                : v < 0.06 ? ItemData.Rarity.Epic
                : v < 0.20 ? ItemData.Rarity.Rare
                : v < 0.50 ? ItemData.Rarity.Uncommon
                : ItemData.Rarity.Common;
            // The clamps compare enum values, so rarities must be declared from Common upward; if
            // min exceeds max, max wins because it is applied last.
            if (rarity < min) rarity = min;
            if (rarity > max) rarity = max;
            return rarity;
        }

        static readonly WeaponData.Skills[] weaponSkills = {
            WeaponData.Skills.Heavy, WeaponData.Skills.Quick, WeaponData.Skills.Absorb, WeaponData.Skills.Knockback,
            WeaponData.Skills.Wide, WeaponData.Skills.Hard, WeaponData.Skills.Heart, WeaponData.Skills.Steal };

        static readonly ArmorData.Skills[] armorSkills = {
            ArmorData.Skills.Portion, ArmorData.Skills.StaminaRecovery, ArmorData.Skills.NoDamagePlus, ArmorData.Skills.IgnoreFire,
            ArmorData.Skills.IgnoreIce, ArmorData.Skills.IgnoreThunder, ArmorData.Skills.Gold, ArmorData.Skills.Exp };

        //レア以上の装備は、レアリティに応じた数のスキルが付く
        static int skillNum(ItemData.Rarity rarity) => Mathf.Max(0, (int)rarity - (int)ItemData.Rarity.Uncommon);

        /// <summary>
        /// Draw order per call: rarity, weapon or armor, then category, then one draw per skill
        /// slot.
        /// </summary>
        EquipmentData randomEquipment(System.Random r, int level, DropLevel dropLevel, ItemData.Rarity min, ItemData.Rarity max, float rate)
        {
            var rarity = rollRarity(r, min, max, rate);
            level = Mathf.Max(1, level);
            if (r.Next(2) == 0)
            {
                var categories = weaponCategories(dropLevel);
                var w = createWeapon(categories[r.Next(categories.Length)], level, rarity);
                // skillNum gives one slot per rarity step above Uncommon; repeated or skipped
                // picks can leave fewer distinct skills.
                for (int i = 0; i < skillNum(rarity); i++)
                {
                    var s = weaponSkills[r.Next(weaponSkills.Length)];
                    // Heavy and Quick never appear together; a conflicting pick is skipped, not
                    // redrawn.
                    if ((s == WeaponData.Skills.Heavy && w.hasSkill(WeaponData.Skills.Quick)) ||
                        (s == WeaponData.Skills.Quick && w.hasSkill(WeaponData.Skills.Heavy))) continue;
                    w.skills |= s;
                }
                return w;
            }
            // Picks one of the three item types starting at Armor and one of the three categories
            // starting at Small, relying on those runs of enum values.
            var type = ItemData.ItemType.Armor + r.Next(3);
            var a = createArmor(ArmorData.Category.Small + r.Next(3), level, type, rarity);
            for (int i = 0; i < skillNum(rarity); i++)
            {
                // Skills are bit flags, so a repeated pick adds nothing.
                a.skills |= armorSkills[r.Next(armorSkills.Length)];
            }
            return a;
        }

        //オーブ(アクセサリ)。たまに特殊なもの
        static AccessoryData randomAccessory(System.Random r, ItemData.Rarity min, float rate)
        {
            // One time in ten gives one of six special accessories starting at Gold, with rarity
            // forced to Rare or above.
            if (r.Next(10) == 0)
            {
                var rare = AccessoryData.Accessory.Gold + r.Next(6);
                return new AccessoryData(ItemData.ItemType.Accessory, rollRarity(r, ItemData.Rarity.Rare, ItemData.Rarity.Legendary, rate), rare);
            }
            // Otherwise one of six accessories from Strength, with rarity from min up to
            // Legendary.
            var normal = AccessoryData.Accessory.Strength + r.Next(6);
            return new AccessoryData(ItemData.ItemType.Accessory, rollRarity(r, min, ItemData.Rarity.Legendary, rate), normal);
        }

        /// <summary>
        /// Example: level 10 gives 35 × 0.8 to 35 × 1.2, so 28 to 41 coins at CoinRate 1, never
        /// below 1.
        /// </summary>
        int coinValue(System.Random r, int level) => Mathf.Max(1, (int)((5 + 3 * Mathf.Max(level, 1)) * (0.8 + 0.4 * r.NextDouble()) * difficulty.CoinRate));

        DropData randomMaterial(System.Random r, DropLevel dropLevel)
        {
            // Every material in the list is equally likely.
            var list = materials(dropLevel);
            return new DropMaterialData { material = list[r.Next(list.Count)] };
        }

        /// <summary>
        /// DropRate scales every chance drawn through this check; a product of 1 or more always
        /// passes.
        /// </summary>
        bool check(System.Random r, float rate) => r.NextDouble() < rate * difficulty.DropRate;

        //宝箱の中身
        public void generateTreasure(List<DropData> list, int level, TreasureBox.TreasureType type, int seed, DropLevel dropLevel, float rate)
        {
            // The same seed, level, type, dropLevel and rate always give the same contents.
            var r = new System.Random(seed);
            int count;
            ItemData.Rarity min;
            int coinMul;
            // Sets the number of item rolls, the lowest equipment rarity and the coin multiplier;
            // any type not listed counts as a one-item common box.
            switch (type)
            {
                case TreasureBox.TreasureType.Uncommon: count = 2; min = ItemData.Rarity.Uncommon; coinMul = 3; break;
                case TreasureBox.TreasureType.Rare: count = 3; min = ItemData.Rarity.Rare; coinMul = 5; break;
                case TreasureBox.TreasureType.Special: count = 3; min = ItemData.Rarity.Uncommon; coinMul = 10; break;
                case TreasureBox.TreasureType.BossUncommon: count = 3; min = ItemData.Rarity.Uncommon; coinMul = 10; break;
                default: count = 1; min = ItemData.Rarity.Common; coinMul = 2; break;
            }

            // Gold is always the first entry.
            list.Add(new DropGoldData { gold = coinValue(r, level) * coinMul });
            for (int i = 0; i < count; i++)
            {
                // Shares per roll: 55% equipment, 15% accessory, 20% material, 5% potion, 5% HP
                // heal.
                int v = r.Next(100);
                if (v < 55)
                {
                    list.Add(new DropItemData { item = randomEquipment(r, level, dropLevel, min, ItemData.Rarity.Legendary, rate) });
                }
                else if (v < 70)
                {
                    list.Add(new DropItemData { item = randomAccessory(r, ItemData.Rarity.Common, rate) });
                }
                else if (v < 90)
                {
                    list.Add(randomMaterial(r, dropLevel));
                }
                else if (v < 95)
                {
                    list.Add(new DropPortionData());
                }
                else
                {
                    list.Add(new DropHealData(DropHeal.Type.HP));
                }
            }
        }

        //宝箱から固有素材が出るか
        public bool checkUniqueDrop(int seed, TreasureBox.TreasureType type, float rate)
        {
            // Mixing the seed gives a number stream apart from generateTreasure's, so a box's
            // unique-drop roll does not repeat its first content roll.
            var r = new System.Random(seed ^ 0x3c6ef372);
            float chance;
            switch (type)
            {
                case TreasureBox.TreasureType.Uncommon: chance = 0.25f; break;
                case TreasureBox.TreasureType.Rare: chance = 0.5f; break;
                case TreasureBox.TreasureType.Special: chance = 0.5f; break;
                case TreasureBox.TreasureType.BossUncommon: chance = 1.0f; break;
                default: chance = 0.1f; break;
            }
            // rate raises the chance proportionally; with rate 0 or more BossUncommon always
            // passes, because NextDouble stays below 1.
            return r.NextDouble() < chance * (1 + rate);
        }

        //敵を倒した時のドロップ(エリートはオーブを確定で落とす)
        public void generateTreasureEnemy(List<DropData> list, int level, int seed, DropLevel dropLevel, Inventory.Material[] uniqueDrop, bool isElite, float rate)
        {
            // Draws happen in the order below and each check uses a draw, so adding or reordering
            // checks changes every seed's result.
            var r = new System.Random(seed);
            if (isElite)
            {
                // An elite always adds an accessory of at least Uncommon, without a DropRate
                // check.
                list.Add(new DropItemData { item = randomAccessory(r, ItemData.Rarity.Uncommon, rate) });
            }
            if (check(r, 0.4f))
            {
                list.Add(new DropGoldData { gold = coinValue(r, level) });
            }
            // Heal drops are HP or MP with equal odds.
            if (check(r, 0.1f))
            {
                list.Add(new DropHealData(r.Next(2) == 0 ? DropHeal.Type.HP : DropHeal.Type.MP));
            }
            if (check(r, 0.08f * (1 + rate)))
            {
                list.Add(randomMaterial(r, dropLevel));
            }
            // No roll is drawn when uniqueDrop is null or empty; elites have ten times the chance.
            if (uniqueDrop != null && uniqueDrop.Length > 0 && check(r, (isElite ? 0.5f : 0.05f) * (1 + rate)))
            {
                list.Add(new DropMaterialData { material = uniqueDrop[r.Next(uniqueDrop.Length)] });
            }
            // Equipment comes from the same pool as treasure boxes, at any rarity.
            if (check(r, 0.04f * (1 + rate)))
            {
                list.Add(new DropItemData { item = randomEquipment(r, level, dropLevel, ItemData.Rarity.Common, ItemData.Rarity.Legendary, rate) });
            }
        }

        //宝の祠の装備(レア以上)
        public DropItemData generateRandomEquipment(int level, int seed, DropLevel dropLevel, float rate)
        {
            // Always equipment, Rare to Legendary.
            var r = new System.Random(seed);
            return new DropItemData { item = randomEquipment(r, level, dropLevel, ItemData.Rarity.Rare, ItemData.Rarity.Legendary, rate) };
        }

        //店の品揃え。呼び出し側が UnityEngine.Random の種を決める
        public List<ItemData> generateStoreEquipment(int level, DropLevel dropLevel)
        {
            // Random here is UnityEngine.Random, so the stock differs per call unless the caller
            // sets its state first.
            var r = new System.Random(Random.Range(0, int.MaxValue));
            var list = new List<ItemData>();
            for (int i = 0; i < 8; i++)
            {
                // Eight items at level 1 to 2 below the given level, never under 1, capped at
                // Rare, with no rarity bonus.
                list.Add(randomEquipment(r, Mathf.Max(1, level - r.Next(3)), dropLevel, ItemData.Rarity.Common, ItemData.Rarity.Rare, 0));
            }
            return list;
        }
        #endregion

        #region ペット
        /// <summary>
        /// The values select getPetSkillValue's formula; None returns 0.
        /// </summary>
        public enum PetSkills
        {
            RecoveryHP,
            RecoveryMP,
            AttackSupport,
            DefenceSupport,
            FindCoin,
            FindMaterial,
            FindEquipment,
            None,
        }

        //牧場で見つかるペットの種類(先頭は最初の一匹): ペットの処理を持つ敵(Slime, Chaser, JerryFish, Flyer, Stomper)のカテゴリ
        public static EnemyManager.EnemyCategory[] PetCategories { get; set; } = {
            EnemyManager.EnemyCategory.Slime,
            EnemyManager.EnemyCategory.MonoHornRabbit,
            EnemyManager.EnemyCategory.JerryFish,
            EnemyManager.EnemyCategory.Bird,
            EnemyManager.EnemyCategory.LavaAnimal,
        };

        /// <summary>
        /// isMaxPetLevel is true at level 30 and above.
        /// </summary>
        const int maxPetLevel = 30;

        public static bool isMaxPetLevel(int level) => level >= maxPetLevel;

        //次のレベルまでの経験値
        public static int getNextPetExp(int level) => 100 * Mathf.Max(level, 1);

        //部屋に落とし物がある確率(素材、コイン)
        public static float getPetDropRate(int rank, int level) => 0.05f * rank + 0.002f * level;

        /// <summary>
        /// Equipment finds run at half the coin and material rate; rank 2 at level 10 gives 0.05 +
        /// 0.01 = 0.06.
        /// </summary>
        public static float getPetDropEquipmentRate(int rank, int level) => 0.025f * rank + 0.001f * level;

        //体力、MPの回復率(最大値に対する割合)
        public static float getPetHealRate(int rank, int level) => 0.1f * rank + 0.005f * level;

        //攻撃力、防御力の増加率
        public static float getPetSupportRate(int rank, int level) => 0.05f * rank + 0.002f * level;

        /// <summary>
        /// Paired skills share a formula, so RecoveryHP and RecoveryMP return the same value for
        /// the same rank and level.
        /// </summary>
        public static float getPetSkillValue(PetSkills skill, int rank, int level)
        {
            switch (skill)
            {
                case PetSkills.RecoveryHP:
                case PetSkills.RecoveryMP:
                    return getPetHealRate(rank, level);
                case PetSkills.AttackSupport:
                case PetSkills.DefenceSupport:
                    return getPetSupportRate(rank, level);
                case PetSkills.FindCoin:
                case PetSkills.FindMaterial:
                    return getPetDropRate(rank, level);
                case PetSkills.FindEquipment:
                    return getPetDropEquipmentRate(rank, level);
                default:
                    return 0;
            }
        }

        public DropData getPetCoin(int seed, int level)
        {
            var r = new System.Random(seed);
            // A pet's coin find is five times one coinValue roll.
            return new DropGoldData { gold = coinValue(r, level) * 5 };
        }

        public DropData getPetMaterial(int seed, DropLevel dropLevel)
        {
            // The same seed and drop level always give the same material.
            return randomMaterial(new System.Random(seed), dropLevel);
        }

        //深い階ほどレアが出やすい
        public DropData getPetEquipment(int seed, int level, DropLevel dropLevel, int floor)
        {
            var r = new System.Random(seed);
            // The floor feeds rollRarity's rate; floor 20 gives rate 1, which doubles the
            // Legendary chance to 2%.
            return new DropItemData { item = randomEquipment(r, level, dropLevel, ItemData.Rarity.Uncommon, ItemData.Rarity.Legendary, 0.05f * floor) };
        }
        #endregion

        #region スキル(村の訓練所)
        /// <summary>
        /// The order is that of the entries in skillGroups.
        /// </summary>
        public enum SkillType
        {
            Luck,
            Portion,
            Inventory,
            Storage,
            Stamina,
            Guts,
            JustGuard,
            BareArts,
            SwordArts,
            SpearArts,
            DaggerArts,
            WhipArts,
            BowArts,
            HammerArts,
            FireRuneArts,
            ThunderRuneArts,
            IceRuneArts,
            BoomerangArts,
        }

        /// <summary>
        /// One purchasable tier of a skill type and its price.
        /// </summary>
        public class Skill
        {
            public SkillType type { get; set; }
            public uint cost { get; set; }

            public Skill(SkillType type, uint cost)
            {
                this.type = type;
                this.cost = cost;
            }
        }

        //スキルの並び(同じ種類は段階順に続き、GUISkillTreeButton.SkillIDが先頭を指す)
        static readonly (SkillType type, int levels, uint cost)[] skillGroups = {
            (SkillType.Luck, 5, 500),
            (SkillType.Portion, 3, 1000),
            (SkillType.Inventory, 5, 500),
            (SkillType.Storage, 5, 300),
            (SkillType.Stamina, 3, 1000),
            (SkillType.Guts, 1, 5000),
            (SkillType.JustGuard, 1, 3000),
            (SkillType.BareArts, 3, 800),
            (SkillType.SwordArts, 3, 800),
            (SkillType.SpearArts, 3, 800),
            (SkillType.DaggerArts, 3, 800),
            (SkillType.WhipArts, 3, 800),
            (SkillType.BowArts, 3, 800),
            (SkillType.HammerArts, 3, 800),
            (SkillType.FireRuneArts, 3, 800),
            (SkillType.ThunderRuneArts, 3, 800),
            (SkillType.IceRuneArts, 3, 800),
            (SkillType.BoomerangArts, 3, 800),
        };

        /// <summary>
        /// Built once from skillGroups; static initializers run in declaration order, so
        /// skillGroups must stay declared above this.
        /// </summary>
        public static Skill[] skillList { get; set; } = createSkillList();

        /// <summary>
        /// Read once at type initialization; assigning a new skillList later leaves this at 56
        /// unless it is set too.
        /// </summary>
        public static int skillCount { get; set; } = skillList.Length;

        /// <summary>
        /// Tier costs grow linearly; Luck's five tiers cost 500, 1000, 1500, 2000 and 2500. Groups
        /// follow one another, so BareArts starts at index 23 and SwordArts at 26.
        /// </summary>
        static Skill[] createSkillList()
        {
            var list = new List<Skill>();
            foreach (var g in skillGroups)
            {
                for (int i = 0; i < g.levels; i++)
                {
                    list.Add(new Skill(g.type, g.cost * (uint)(i + 1)));
                }
            }
            return list.ToArray();
        }
        #endregion

        #region 村
        //着せ替えの値段(古代コイン)。0番は最初の服
        public static uint[] customizePrice { get; set; } = { 0, 10, 20, 30, 50, 50, 80, 100 };

        //牧場を広げる値段(farmLevel 0..7)
        public static int[] farmLevelupPrice { get; set; } = { 1000, 2000, 4000, 8000, 12000, 16000, 24000, 32000 };

        //鉱山を広げる値段(mineLevel 0..5、0は広告を見て開く)
        public static int[] mineLevelupPrice { get; set; } = { 0, 3000, 6000, 10000, 15000, 20000, 0 };

        //鉱山の産出(mineLevel毎): V0=鉱石1の割合、V1=鉱石2の割合(残りは鉱石3)、MaxValue=貯まる最大数
        public static (float V0, float V1, int MaxValue)[] mineGenerateData { get; set; } = {
            (1.0f, 0.0f, 0),
            (1.0f, 0.0f, 10),
            (0.9f, 0.1f, 15),
            (0.8f, 0.15f, 20),
            (0.7f, 0.2f, 25),
            (0.6f, 0.25f, 30),
            (0.5f, 0.3f, 40),
        };

        //パッドのボタンの初期位置(右下基準) 攻撃A,攻撃B,アーツX,アーツY,ガード,ポーション,メニュー
        public static Vector2[] initialButtonPositions { get; set; } = {
            new Vector2(-120, 120),
            new Vector2(-260, 80),
            new Vector2(-80, 260),
            new Vector2(-220, 220),
            new Vector2(-380, 60),
            new Vector2(-60, 400),
            new Vector2(-60, -60),
        };

        //アリーナの報酬 [難易度, 到達した階(0..10)] = (コイン, 古代コイン)
        public static (int, int)[,] arenaReward { get; set; } = createArenaReward();

        static (int, int)[,] createArenaReward()
        {
            // Column 0, no wave reached, stays (0, 0).
            var r = new (int, int)[(int)Difficulty.Max, 11];
            // One coin base per difficulty index, read as coin[d].
            int[] coin = { 100, 300, 1000, 3000, 10000 };
            for (int d = 0; d < (int)Difficulty.Max; d++)
            {
                for (int wave = 1; wave <= 10; wave++)
                {
                    // Coins are base × wave; ancient coins come only at wave 5 (d + 1) and wave 10
                    // ((d + 1) × 5). E.g. d 1 at wave 10 gives (3000, 10).
                    r[d, wave] = (coin[d] * wave, wave == 10 ? (d + 1) * 5 : (wave == 5 ? d + 1 : 0));
                }
            }
            return r;
        }
        #endregion

        #region ステージ
        //ステージ選択 [行(洞窟..聖域、アリーナ), 順番]
        // 同じ行は progress 順に解放される(ダンジョン p、そのボス p+1、クリアで p+2)
        public static SystemManager.StageSetting[,] settings { get; set; } = createSettings();

        static SystemManager.StageSetting[,] createSettings()
        {
            var rows = new (StageName stage, Scenario.ScenarioFlag flag, int level)[] {
                (StageName.Cave, Scenario.ScenarioFlag.MainScenario00_Cave, 1),
                (StageName.Forest, Scenario.ScenarioFlag.MainScenario01_Forest, 5),
                (StageName.Swamp, Scenario.ScenarioFlag.MainScenario02_Swamp, 10),
                (StageName.Ruin, Scenario.ScenarioFlag.MainScenario03_Ruin, 15),
                (StageName.Sea, Scenario.ScenarioFlag.MainScenario04_Sea, 20),
                (StageName.Volcano, Scenario.ScenarioFlag.MainScenario05_Volcano, 25),
                (StageName.Castle, Scenario.ScenarioFlag.MainScenario06_Castle, 30),
                (StageName.IceCave, Scenario.ScenarioFlag.MainScenario07_IceCave, 20),
                (StageName.Sanctuary, Scenario.ScenarioFlag.MainScenario08_Sanctuary, 50),
            };
            var steps = new (Difficulty difficulty, int variation, int addLevel)[] {
                (Difficulty.Normal, 0, 0),
                (Difficulty.Normal, 1, 3),
                (Difficulty.Hard, 0, 25),
                (Difficulty.VeryHard, 0, 45),
                (Difficulty.SuperHard, 0, 60),
            };

            // One row per story stage plus the arena row, and two columns per step: dungeon, then
            // boss.
            var s = new SystemManager.StageSetting[rows.Length + 1, steps.Length * 2];
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < steps.Length; j++)
                {
                    var row = rows[i];
                    var step = steps[j];
                    // Example: Forest at Hard gives level 5 + 25 = 30 and boss level 34, stored in
                    // columns 4 and 5.
                    int level = row.level + step.addLevel;
                    int bossLevel = level + 4;
                    s[i, j * 2] = new SystemManager.StageSetting(row.stage, step.variation, bossLevel, row.flag, (byte)(j * 2), step.difficulty, level);
                    // The boss column uses the next StageName value, so each boss stage must
                    // follow its dungeon in the enum; both columns share the boss level field.
                    s[i, j * 2 + 1] = new SystemManager.StageSetting(row.stage + 1, step.variation, bossLevel, row.flag, (byte)(j * 2 + 1), step.difficulty, bossLevel);
                }
            }

            //アリーナ(ArenaActivatorが Arena/<難易度> を読む)
            int arena = rows.Length;
            // Only columns 0 to 2 of the arena row are set, all with progress 0; its other columns
            // stay at their default.
            s[arena, 0] = new SystemManager.StageSetting(StageName.Arena, 0, 10, Scenario.ScenarioFlag.Arena, 0, Difficulty.Normal, 10);
            s[arena, 1] = new SystemManager.StageSetting(StageName.Arena, 0, 30, Scenario.ScenarioFlag.Arena, 0, Difficulty.Hard, 30);
            s[arena, 2] = new SystemManager.StageSetting(StageName.Arena, 0, 60, Scenario.ScenarioFlag.Arena, 0, Difficulty.VeryHard, 60);
            return s;
        }
        #endregion
    }
}
