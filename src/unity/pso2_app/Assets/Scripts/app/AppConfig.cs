using System.IO;
using UnityEngine;

namespace app
{
public class AppConfig : SaveData {

    /// <summary>
    /// 設定
    /// </summary>
    public Configuration config { get; set; } = new Configuration();

    /// <summary>
    /// 読込
    /// </summary>
    /// <param name="reader"></param>
    public void load(BinaryReader reader)
    {
        this.config.read(reader);
    }

    /// <summary>
    /// 保存
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="saveOption"></param>
    public void save(BinaryWriter writer, int saveOption)
    {
        // saveOption is not used; the whole configuration is always written, and load must read it
        // back in the same order.
        this.config.writer(writer);
    }

}//AppConfig

}//app
