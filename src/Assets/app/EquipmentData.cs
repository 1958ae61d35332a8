/*
 * Adds durability and forging state for wearable gear. recovery restores durability to full, and
 * the fields are saved right after the base item fields.
 */
using System.IO;
using UnityEngine;

namespace app
{
    public class EquipmentData : ItemData
    {
        public int maxDurability { get; set; }

        public int durability { get; set; }

        public int forgeCount { get; set; }

        public int baseLevel { get; set; }

        //@param sub 減らす量
        public void subDurability(int sub) => durability -= sub;

        public bool isBroken => durability <= 0;

        public bool isMaxForge => forgeCount >= 5;

        /// <summary>
        /// Caches a built display string; WeaponData.detail fills it on first use.
        /// </summary>
        protected string text { get; set; }

        public override void recovery()
        {
            base.recovery();

            durability = maxDurability;
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            
            // Layout after the base fields is int max, int current, byte forge count, ushort base
            // level, then a padding byte and int. write must keep the same order and widths, so a
            // forgeCount above 255 or a baseLevel above 65535 does not survive a save.
            maxDurability = reader.ReadInt32();
            durability = reader.ReadInt32();
            forgeCount = reader.ReadByte();
            baseLevel = reader.ReadUInt16();
            reader.ReadByte();
            reader.ReadInt32();
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);

            writer.Write(maxDurability);
            writer.Write(durability);
            writer.Write((byte)forgeCount);
            writer.Write((ushort)baseLevel);
            writer.Write((byte)0);
            writer.Write((int)0);
        }
    }
}
