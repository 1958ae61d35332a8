/*
 * Tracks achievement flags as bits of one 64-bit word, plus capped coin and kill totals. save and
 * load use a fixed order of 8, 4 and 4 bytes.
 */
using System.IO;

namespace app
{
    // 戦績: 達成フラグ、累計獲得コイン、累計撃破数。AppSaveDataの戦績セクションに保存される
    public class Achievement
    {
        public enum Flag
        {
            CaveBoss,
            ForestBoss,
            SwampBoss,
            RuinBoss,
            SeaBoss,
            VolcanoBoss,
            IceCaveBoss,
            CastleBoss,
            OldGod,
            OldGodHard,
            Ultimate,
            ArenaEasy,
            ArenaNormal,
            ArenaHard,
            PurchaseAllItems,
        }

        ulong flags { get; set; }

        public int coin { get; set; }

        public int killCount { get; set; }

        /// <summary>
        /// Each Flag is a bit position. All 15 members fit in the 64-bit word.
        /// </summary>
        public bool checkFlag(Flag flag) => (flags & (1UL << (int)flag)) != 0;

        public void setAchievement(Flag flag)
        {
            flags |= 1UL << (int)flag;
        }

        public void addCoin(int c)
        {
            // The sum is done in long and clamped. Example: int.MaxValue-5 plus 10 stays at
            // int.MaxValue. A large negative c can still push the total below zero.
            coin = (int)System.Math.Min((long)coin + c, int.MaxValue);
        }

        public void addKillCount()
        {
            if (killCount < int.MaxValue) killCount++;
        }

        public void save(BinaryWriter writer)
        {
            writer.Write(flags);
            writer.Write(coin);
            writer.Write(killCount);
        }

        public void load(BinaryReader reader)
        {
            // The read order must match save exactly: flags, then coin, then killCount.
            flags = reader.ReadUInt64();
            coin = reader.ReadInt32();
            killCount = reader.ReadInt32();
        }
    }
}
