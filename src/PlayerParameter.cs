/*
 * Holds the player's current and maximum HP and serializes them as two Int32 values, hp then
 * maxHP; read and write must keep that order.
 */
using System.IO;
using app.manager;
using UnityEngine;

public class PlayerParameter
{

    #region プロパティ

    public int hp { get; set; }
    public int maxHP { get; set; }
    #endregion

    #region メソッド
    public void read(BinaryReader reader)
    {
        this.hp = reader.ReadInt32();
        this.maxHP = reader.ReadInt32();
    }

    public void write(BinaryWriter writer)
    {
        writer.Write(this.hp);
        writer.Write(this.maxHP);
    }

    #endregion
}
