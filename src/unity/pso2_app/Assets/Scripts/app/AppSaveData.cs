/*
 * Writes and reads the main save as fixed-offset sections: a version number and user data at the
 * start, followed by suspend, achievement, inventory, scenario, pet and storage blocks. Each block
 * is reached by seeking to its constant offset. load rebuilds the SystemManager and
 * InventoryManager state from these sections, reading only the blocks the stored version has. save
 * writes the current version followed by either every section or the scenario block alone. Because
 * sections are found by offset, every block must fit before the next offset, or writing the next
 * section overwrites its tail.
 */
using System;
using System.IO;
using UnityEngine;
using app.manager;

namespace app
{
public class AppSaveData : SaveData {

    /// <summary>
    /// セーブオプション
    /// </summary>
    [Flags]
    public enum SaveOption
    {
        Normal   = 1, //ファイルコピーあり
        Scenario = 1 << 2, //セーブデータ上書き
    }

    //============================================================
    /// <summary>
    /// バージョン
    /// </summary>
    const int version = 3;

    // セーブ位置
    const int SuspendDataSection = 1 * 256;
    /// <summary>
    /// The offsets in bytes are suspend 256, achievement 4096, inventory 8192, scenario 32768, pet
    /// 36864 and storage 40960; the user data written right after the four-byte version must end
    /// before 256.
    /// </summary>
    const int AchievementSection = 16 * 256;
    const int InventorySection = 32 * 256;
    const int SenarioSection = 32 * 1024;
    const int PetSection = 36 * 1024;
    const int StorageSection = 40 * 1024;

    /// <summary>
    /// 読込
    /// </summary>
    /// <param name="reader"></param>
    public void load(BinaryReader reader)
    {
        //-------------
        // バージョン
        //-------------
        int v = reader.ReadInt32();

        //------------------
        // ユーザーデータ
        //------------------
        SystemManager.Instance.userData = new UserData();
        SystemManager.Instance.userData.read(reader);
        // applySkill works from the freshly read user data, so it has to follow the read.
        SystemManager.Instance.applySkill();

        //-------------------
        // 中断データ
        //-------------------
        if(v <= 1)
        {
            // Only files of version 1 or lower carry a suspend block here, and only version 1
            // holds data after the flag.
            reader.BaseStream.Position = SuspendDataSection;
            bool isNotNull1 = reader.ReadBoolean();
            if(isNotNull1 && v >= 1)
            {
                SystemManager.SuspendData s = new SystemManager.SuspendData();
                SystemManager.Instance.suspendData = s;
                s.read(reader);
            }
        }

        //-------------------
        // 戦績
        //-------------------
        reader.BaseStream.Position = AchievementSection;
        SystemManager.Instance.resetAchievement();
        readAchievement(reader, SystemManager.Instance.achievement);

        //-------------------
        // インベントリ
        //-------------------
        reader.BaseStream.Position = InventorySection;
        {
            InventoryManager.Instance.clear();
            readInventory(reader, InventoryManager.inventory);
        }

        //-------------------
        // シナリオ
        //-------------------
        reader.BaseStream.Position = SenarioSection;
        SystemManager.Instance.scenario = new Scenario();
        SystemManager.Instance.scenario.read(reader);

        // Pet and storage blocks exist only from version 3 on; for older files these objects keep
        // whatever contents they already hold.
        if(v >= 3)
        {
            //ペット
            reader.BaseStream.Position = PetSection;
            SystemManager.Instance.petData.read(reader);

            //預かり
            reader.BaseStream.Position = StorageSection;
            SystemManager.Instance.storage.read(reader);
        }
    }

    /// <summary>
    /// 保存
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="saveOption"></param>
    public void save(BinaryWriter writer, int saveOption)
    {
        SaveOption option = (SaveOption)saveOption;

        //------------------
        // 常時保存
        //------------------
        writer.Write(AppSaveData.version);

        // The exact comparison means only the value 4 takes this path, writing the version and the
        // scenario block alone. Normal (1) or a combined 5 writes everything.
        if(option == SaveOption.Scenario)
        {
            writer.Seek(SenarioSection, SeekOrigin.Begin);
            SystemManager.Instance.scenario.write(writer);
            return;
        }

        //-------------------
        // ユーザーデータ
        //-------------------
        {
            SystemManager.Instance.userData.write(writer);
        }

        //-------------------
        // 中断データ
        //-------------------
        writer.Seek(SuspendDataSection, SeekOrigin.Begin);
        // The full save always stores false in the suspend flag; load reads that flag only for
        // version 1 or lower, and this method always writes version 3.
        writer.Write(false);

        //-------------------
        // 戦績
        //-------------------
        writer.Seek(AchievementSection, SeekOrigin.Begin);
        writeAchievement(writer, SystemManager.Instance.achievement);

        //-------------------
        // インベントリ
        //-------------------
        writer.Seek(InventorySection, SeekOrigin.Begin);
        writeInventory(writer, InventoryManager.inventory);

        //-------------------
        // シナリオ
        //-------------------
        writer.Seek(SenarioSection, SeekOrigin.Begin);
        SystemManager.Instance.scenario.write(writer);

        //-------------------
        // ペット
        //-------------------
        writer.Seek(PetSection, SeekOrigin.Begin);
        SystemManager.Instance.petData.write(writer);

        //預かり
        writer.Seek(StorageSection, SeekOrigin.Begin);
        SystemManager.Instance.storage.write(writer);
    }

    /// <summary>
    /// インベントリの書き込み
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="inventory"></param>
    void writeInventory(BinaryWriter writer, Inventory inventory)
    {
        inventory.write(writer);
    }

    /// <summary>
    /// インベントリの読み込み
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="inventory"></param>
    void readInventory(BinaryReader reader, Inventory inventory)
    {
        inventory.read(reader);
    }

    /// <summary>
    /// 戦績の書き込み
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="data"></param>
    void writeAchievement(BinaryWriter writer, Achievement data)
    {
        data.save(writer);
    }

    /// <summary>
    /// 戦績の読み込み
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="data"></param>
    void readAchievement(BinaryReader reader, Achievement data)
    {
        data.load(reader);
    }



}//AppSaveData

}//app
