/*
 * Holds the player's pets and saves or loads them in a fixed binary layout. Each Work records one
 * pet's name, level, experience, category, per-skill ranks and the unique ID that find searches
 * by. Level thresholds come from MasterTable. PetData.read clears the list and rebuilds it from a
 * count followed by that many Work records, then petID and three reserved ints. write emits the
 * same sequence, so the two must change together.
 */
using System.IO;
using app;
using System.Collections.Generic;
using app.manager;
using UnityEngine;
/// <summary>
/// ペットのデータ
/// </summary>
public class PetData
{
    public class Work
    {
        public string name { get; set; }

        public int level { get; set; } = 1;
        public int exp { get; set; } = 0;
        public EnemyManager.EnemyCategory category { get; set; }

        /// <summary>
        /// Indexed by the numeric value of MasterTable.PetSkills, where a rank of 0 means the pet
        /// lacks that skill. The array has 16 entries, the same 16 bytes that read and write
        /// transfer.
        /// </summary>
        byte[] skillRanks { get; set; } = new byte[16];


        public bool isMaxLevel { get { return MasterTable.isMaxPetLevel(level); } }
        public uint uniqueID { get; set; }
        public long lastTime { get; set; }

        /// <summary>
        /// Levels up repeatedly while the total reaches the current threshold, so one large gain
        /// can cross several levels. Surplus is not subtracted; the same total is compared against
        /// each higher threshold. For example, with thresholds 100 and 250, adding 300 to 0 at
        /// level 1 ends at level 3 with exp 300. At max level, exp is pinned to that level's
        /// threshold.
        /// </summary>
        public void addExp(int exp)
        {
            if (isMaxLevel)
            {
                this.exp = MasterTable.getNextPetExp(level);
                return;
            }
            

            var nextExp = MasterTable.getNextPetExp(level);
            this.exp += exp;
            while (this.exp >= nextExp)
            {
                level++;
                if (isMaxLevel)
                {
                    this.exp = nextExp;
                    break;
                }
                nextExp = MasterTable.getNextPetExp(level);
            }
        }


        /// <summary>
        /// Counts only skills with a nonzero rank, in PetSkills order. If slots 2 and 5 are set,
        /// index 1 returns skill 5. An index past the last owned skill returns PetSkills.None.
        /// </summary>
        public MasterTable.PetSkills getSkill(int index)
        {
            int tgtIndex = 0;

            for (int i = 0; i < this.skillRanks.Length; i++)
            {
                if (this.skillRanks[i] > 0)
                {
                    if (tgtIndex++ == index)
                    {
                        return (MasterTable.PetSkills)i;
                    }
                }
            }

            return MasterTable.PetSkills.None;
        }

        /// <summary>
        /// skill must map to 0–15; any other value makes the array access throw.
        /// </summary>
        public int getSkillRank(MasterTable.PetSkills skill)
        {
            return this.skillRanks[(int)skill];
        }

        public void setupSkill(MasterTable.PetSkills skill, byte rank)
        {
            this.skillRanks[(int)skill] = rank;
        }

        public bool hasSkill(MasterTable.PetSkills skill)
        {
            return getSkillRank(skill) > 0;
        }
        public bool isLevelup()
        {
            if (isMaxLevel)
            {
                return false;
            }

            var nextExp = MasterTable.getNextPetExp(level);
            return exp >= nextExp;
        }

        /// <summary>
        /// Resets exp to 0 instead of carrying the surplus, and does not check max level itself;
        /// isLevelup performs that check.
        /// </summary>
        public void levelup()
        {
            exp = 0;
            level++;
        }

        public void read(BinaryReader reader)
        {
            this.name = reader.ReadString();
            this.level = reader.ReadInt32();

            this.exp = reader.ReadInt32();
            this.category = (EnemyManager.EnemyCategory)reader.ReadInt32();
            this.skillRanks = reader.ReadBytes(16);
            this.uniqueID = reader.ReadUInt32();
            this.lastTime = reader.ReadInt64();
            // Three reserved ints are read and discarded so the stream stays aligned with write,
            // which emits zeros there.
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();

        }

        public void write(BinaryWriter writer)
        {
            writer.Write(this.name);
            writer.Write(this.level);

            writer.Write(this.exp);
            writer.Write((int)this.category);
            writer.Write(this.skillRanks);
            writer.Write(this.uniqueID);
            writer.Write(this.lastTime);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
        }
    }

    #region プロパティ

    public bool isFull { get {
            // The list is full once the pet count reaches farmCapacity in SystemManager's user
            // data.
            return works.Count >= Singleton<SystemManager>.Instance.userData.farmCapacity;
        } }
    public List<Work> works { get; set; } = new List<Work>();
    public uint petID { get; set; }

    #endregion

    /// <summary>
    /// Linear search by uniqueID. Returns the first match if IDs repeat, or null if none match.
    /// </summary>
    public PetData.Work find(uint uid)
    {
        foreach(var w in works)
        {
            if(w.uniqueID == uid)
            {
                return w;
            }
        }

        return null;
    }

    #region メソッド
    public void read(BinaryReader reader)
    {
        this.works.Clear();


        var num = reader.ReadInt32();
        for (int i = 0; i < num; i++)
        {
            var w = new Work();

            // The Work is added before it is read, so if read throws partway, the list keeps a
            // partly filled entry.
            this.works.Add(w);

            w.read(reader);
        }

        this.petID = reader.ReadUInt32();


        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();

    }

    public void write(BinaryWriter writer)
    {
        if (this.works != null)
        {
            writer.Write(this.works.Count);

            foreach (var item in this.works)
            {
                item.write(writer);
            }
        }
        else
        {
            // A null list is written as count 0, so read still finds a count before petID.
            writer.Write((int)0);
        }

        writer.Write(this.petID);
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);
    }

    #endregion

}
