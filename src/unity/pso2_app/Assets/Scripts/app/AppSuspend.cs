/*
 * Saves and restores the suspend record: a version integer, a presence flag and, when present, a
 * SystemManager.SuspendData built from the current run. load ignores the version and returns early
 * when the flag is false; otherwise it installs a new SuspendData on SystemManager before filling
 * it.
 */
using System.IO;
using UnityEngine;
using app.manager;

namespace app
{
/// <summary>
/// 中断データ
/// </summary>
public class AppSuspend : SaveData {

    /// <summary>
    /// バージョン
    /// </summary>
    const int version = 0;

    /// <summary>
    /// 読込
    /// </summary>
    /// <param name="reader"></param>
    public void load(BinaryReader reader)
    {
        // The version value is read only to move past it.
        int NotUsed1 = reader.ReadInt32();
        bool isNotNull = reader.ReadBoolean();
        if(!isNotNull)
        {
            return;
        }
        SystemManager.SuspendData s = new SystemManager.SuspendData();
        SystemManager.Instance.suspendData = s;
        s.read(reader);
    }

    /// <summary>
    /// 保存
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="saveOption"></param>
    public void save(BinaryWriter writer, int saveOption)
    {
        writer.Write(AppSuspend.version); // サスペンドファイルの互換用
        AppSuspend.writeSuspend(writer);
    }

    /// <summary>
    /// 中断データを書き込む
    /// </summary>
    /// <param name="writer"></param>
    public static void writeSuspend(BinaryWriter writer)
    {
        // Nothing at all is written when no GameManager exists; when one does, a missing setting
        // writes just the false flag that load treats as no data.
        if(GameManager.Instance != null)
        {
            if(SystemManager.Instance.setting != null)
            {
                writer.Write(true);
                SystemManager.SuspendData s = new SystemManager.SuspendData(
                    SystemManager.Instance.setting,
                    GameManager.floor,
                    SystemManager.Instance.playtime,
                    SystemManager.Instance.gameSeed,
                    GameManager.Instance.itemSeed,
                    GameManager.parameter.hp,
                    GameManager.inventory.portionCount,
                    SystemManager.Instance.isContinued);

                s.write(writer);
            }
            else
            {
                writer.Write(false);
            }
        }
    }

}//AppSuspend

}//app
