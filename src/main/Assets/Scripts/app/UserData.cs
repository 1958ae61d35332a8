/*
 * Holds the player's saved progress values and bit flags, and serialises them to and from a binary
 * stream in a fixed field order. Skills are a 256-bit set spread across four ulongs, and
 * customisation ownership is a 32-bit mask. Helpers test and set bits in both. read and write must
 * list the fields in the same order and widths. Both are virtual, so subclasses can extend the
 * format.
 */
using System.IO;
using UnityEngine;

namespace app
{
    public class UserData
    {
        public int level { get; set; } = 1;

        public int skillPower { get; set; }

        /// <summary>
        /// Starts at 300. Outside this class it changes only through addCoin, subCoin, setCoin and
        /// read.
        /// </summary>
        public int coins { get; private set; } = 300;

        public long exp { get; set; }

        /// <summary>
        /// スキル情報です.
        /// </summary>
        public ulong[] skills = new ulong[4];

        //! スキルを使ったかどうかのビットマスク
        public ulong[] skillMasks = new ulong[4];
        //! 店の住人セット時のランダムシード値
        public int storeSeed { get; set; }

        //!鉱石を取得した時刻
        public long treasureBoxTime { get; set; }

        //!畑を探すで広告を見た時刻
        public long farmSearchAdvertisementTime { get; set; }

        //!畑を探す場所シード値
        public int farmSearchSeed { get; set; }

        //!現在のゲームモード
        public int gameMode { get; set; }

        //!採掘場の鉱石消滅回数
        public long mineTime { get; set; }

        //!採掘場の解放済みレベル
        public int mineLevel { get; set; }

        //!畑の解放済みレベル
        public int farmLevel { get; set; }

        public uint uniqIDs { get; set; }

        public int farmCapacity
        {
            get
            {
                // Capacity is farmLevel plus two, so level 0 gives 2 plots.
                return farmLevel + 2;
            }
        }

        //! カスタマイズアイテムの保持フラグ
        public uint customizeElement { get; set; }

        //! 現在のカスタマイズスキン
        public int skinIndex { get; set; }

        //! アリーナのハイスコア
        public int arenaHighScore { get; set; }

        /// <summary>
        /// Adds to the balance and reports the same amount to the achievement tracker. The uint is
        /// cast to int, so a value above int.MaxValue becomes negative.
        /// </summary>
        public void addCoin(uint c)
        {
            coins += (int)c;
            SystemManager.Instance.achievement.addCoin((int)c);
        }

        /// <summary>
        /// Has no lower bound, so subtracting more than the balance leaves coins negative.
        /// Achievements are not told.
        /// </summary>
        public void subCoin(uint c) => coins -= (int)c;

        public void setCoin(uint c) => coins = (int)c;

        /// <summary>
        /// Caps the level at 6.
        /// </summary>
        public void addMineLevel() => mineLevel = Mathf.Min(mineLevel + 1, 6);

        /// <summary>
        /// 保持フラグが立っているかチェック
        /// </summary>
        public bool hasCustomize(int index)
        {
            // Indices 0 and 1 count as owned without any flag.
            if (index == 0 || index == 1) return true;
            return 0 != (customizeElement & (1 << index));
        }

        /// <summary>
        /// 保持フラグを立てる
        /// </summary>
        public void addCustomize(int index)
        {
            customizeElement |= (1u << index);
        }

        public bool hasSkill(int id)
        {
            // Splits the id into word and bit. For example, id 70 maps to word 1, bit 6. Ids 0 to
            // 255 fit the four words.
            int index = id / 64;
            id %= 64;

            return 0 != (skills[index] & (1ul << id));
        }

        public void setSkill(int id)
        {
            int index = id / 64;
            id %= 64;

            skills[index] |= (1ul << id);
        }

        /// <summary>
        /// データ読み込み
        /// </summary>
        public virtual void read(BinaryReader reader)
        {
            // Fields are read in the exact order and widths that write uses. mineLevel, skinIndex
            // and farmLevel are single bytes, so they range from 0 to 255.
            level = reader.ReadInt32();
            exp = reader.ReadInt64();

            coins = reader.ReadInt32();
            skillPower = reader.ReadInt32();

            skills[0] = reader.ReadUInt64();
            skills[1] = reader.ReadUInt64();
            skills[2] = reader.ReadUInt64();
            skills[3] = reader.ReadUInt64();

            skillMasks[0] = reader.ReadUInt64();
            skillMasks[1] = reader.ReadUInt64();
            skillMasks[2] = reader.ReadUInt64();
            skillMasks[3] = reader.ReadUInt64();

            treasureBoxTime = reader.ReadInt64();

            storeSeed = reader.ReadInt32();

            mineTime = reader.ReadInt64();
            mineLevel = (int)reader.ReadByte();

            skinIndex = (int)reader.ReadByte();

            customizeElement = reader.ReadUInt32();

            arenaHighScore = reader.ReadInt32();

            farmLevel = reader.ReadByte();
            uniqIDs = reader.ReadUInt32();

            farmSearchAdvertisementTime = reader.ReadInt64();
            farmSearchSeed = reader.ReadInt32();

            gameMode = reader.ReadInt32();
        }

        /// <summary>
        /// データの書き込み
        /// </summary>
        public virtual void write(BinaryWriter writer)
        {
            // Must mirror read field for field. The byte casts keep only the low 8 bits, so values
            // above 255 would not survive a save and load.
            writer.Write(level);
            writer.Write(exp);

            writer.Write(coins);
            writer.Write(skillPower);

            writer.Write(skills[0]);
            writer.Write(skills[1]);
            writer.Write(skills[2]);
            writer.Write(skills[3]);

            writer.Write(skillMasks[0]);
            writer.Write(skillMasks[1]);
            writer.Write(skillMasks[2]);
            writer.Write(skillMasks[3]);

            writer.Write(treasureBoxTime);

            writer.Write(storeSeed);

            writer.Write(mineTime);

            writer.Write((byte)mineLevel);
            writer.Write((byte)skinIndex);
            writer.Write(customizeElement);

            writer.Write(arenaHighScore);
            writer.Write((byte)farmLevel);

            writer.Write(uniqIDs);

            writer.Write(farmSearchAdvertisementTime);
            writer.Write(farmSearchSeed);

            writer.Write(gameMode);
        }
    }
}
