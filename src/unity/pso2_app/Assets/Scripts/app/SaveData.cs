using System.IO;

namespace app
{
    // セーブファイルの中身の基底(AppConfig, AppSaveData, AppSuspend)
    // 派生クラスはそれぞれ load(BinaryReader) と save(BinaryWriter, int saveOption) を持つ。
    // Saveはそれを実行時の型で呼ぶ
    public abstract class SaveData
    {
        public void read(BinaryReader reader) => ((dynamic)this).load(reader);

        public void write(BinaryWriter writer, int saveOption) => ((dynamic)this).save(writer, saveOption);
    }
}
