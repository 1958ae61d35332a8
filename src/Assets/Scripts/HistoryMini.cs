/*
 * Summarises one dungeon run (dungeon, floor, difficulty, weapon, accessory and a bit field of
 * outcomes) and writes it into an NCMB object under fixed keys.
 */
using System;
using UnityEngine;
using NCMB;

namespace app
{
    public class HistoryMini
    {
        /// <summary>
        /// Values combine with OR, for example Clear | Purchased is 0x5.
        /// </summary>
        [Flags]
        public enum BIT
        {
            None = 0x0,
            Clear = 0x1,
            Continued = 0x2,
            Purchased = 0x4,
        }

        public string uniqID;
        public int dungeon;
        public int floor;
        public int difficulty;
        public int bit;
        public int weapon;
        public int accessory;

        public void setBit(BIT bit)
        {
            // Replaces the whole field instead of adding to it, so every wanted flag has to be
            // passed in one call.
            this.bit = (int)bit;
        }

        public readonly static string UNIQ_ID = "uniqID";
        public readonly static string DUNGEON = "dungeon";
        public readonly static string FLOOR = "floor";
        public readonly static string DIFFICULTY = "difficulty";
        /// <summary>
        /// The bit field is stored under the key customBit.
        /// </summary>
        public readonly static string CUSTOMBIT= "customBit";
        public readonly static string WEAPON = "weapon";
        public readonly static string ACCESSORY = "accessory";

        public void send(NCMB.NCMBObject obj)
        {
            obj[UNIQ_ID] = uniqID;
            obj[DUNGEON] = dungeon;
            obj[FLOOR] = floor;
            obj[DIFFICULTY] = difficulty;
            obj[CUSTOMBIT] = bit;
            obj[WEAPON] = weapon;
            obj[ACCESSORY] = accessory;

        }
    }
}
