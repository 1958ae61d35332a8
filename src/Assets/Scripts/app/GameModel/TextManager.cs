/*
 * Loads the CSV text assets from Resources into row lists in initialize and serves one cell per
 * request, picked by category, row and language column. getText chooses the list and the column
 * function, and getMessage checks bounds and returns a short error string in place of a missing
 * cell. Before initialize the lists are null and "List is empty." is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace app
{
  public static class TextManager
  {
    public static Language language { get; set; } = Language.Japanease;
    static string[] csvData { get; set; }
    /// <summary>
    /// Rows are separated by the exact two-character sequence CR LF.
    /// </summary>
    static string[] splitter = new string[] {"\r\n"};
    /// <summary>
    /// メッセージ
    /// </summary>
    static List<string[]> messages;
    /// <summary>
    /// システム用メッセージ
    /// </summary>
    static List<string[]> message_system;
    static List<string[]> message_system2;
    /// <summary>
    /// ダンジョン名
    /// </summary>
    static List<string[]> message_dungeonName;
    /// <summary>
    /// アイテム
    /// </summary>
    static List<string[]> message_item;
    /// <summary>
    /// マテリアル
    /// </summary>
    static List<string[]> message_material;
    /// <summary>
    /// モンスター
    /// </summary>
    static List<string[]> message_monster;

    public enum Category
    {
      Word,
      System,
      System2,
      BaseShop,
      SkillShop,
      Base,
      Farm,
      Message,
      DungeonName,
      Item,
      ItemCommentary,
      Material,
      Monster,
    }

    public enum Language
    {
      Japanease,
      English,
      ja = Japanease,
    }

    public static void initialize()
    {
      loadMessage("Message\\Message_Message", ref messages, true);
      loadMessage("Message\\Message_DungeonName", ref message_dungeonName);
      loadMessage("Message\\Message_System", ref message_system);
      loadMessage("Message\\Message_System2", ref message_system2);
      loadMessage("Message\\Message_Item", ref message_item);
      loadMessage("Message\\Message_Material", ref message_material);
      loadMessage("Message\\Message_Monster", ref message_monster);
    }

    /// <summary>
    /// With useIndex, the first line is treated as a header and skipped, and each row goes to the
    /// slot given by its first cell minus one, so a row starting "5" lands at target[4] and slots
    /// without a row stay null. Without it, every line, the first included, is appended in file
    /// order.
    /// </summary>
    static void loadMessage(string path, ref List<string[]> target, bool useIndex = false)
    {
      TextAsset csv = Resources.Load(path) as TextAsset;
      // Every double quote is removed before splitting, so quoted cells are still split at each
      // comma.
      var splitedData = csv.text.Replace("\"", "").Split(splitter, StringSplitOptions.None);
      target = new List<string[]>(splitedData.Length);
      if (useIndex)
      {
        for(int i = 0; i < splitedData.Length; ++i)
        {
          target.Add(null);
        }
        for (int i = 1; i < splitedData.Length; ++i)
        {
          var L = splitedData[i].Split(',');
          // Row IDs start at 1; an ID must not exceed the number of lines, since the list holds
          // exactly that many slots.
          target[L[0].toInt() - 1] = L;
        }
      }
      else
      {
        for(int i = 0; i < splitedData.Length; ++i)
        {
          var L = splitedData[i].Split(',');
          target.Add(L);
        }
      }
    }


    /// <summary>
    /// Categories with no case here return "Message not found." with the category and index
    /// appended.
    /// </summary>
    public static string getText(Category category, int index)
    {
      switch(category)
      {
        case Category.Message:
          return getMessage(index, messages, getLanguageIndex);
        case Category.System:
          return getMessage(index, message_system, getLanguageIndex);
        case Category.System2:
          return getMessage(index, message_system2, getLanguageIndex);
        case Category.DungeonName:
          return getMessage(index, message_dungeonName, getLanguageIndex);
        case Category.Material:
          return getMessage(index, message_material, getLanguageIndex);
        case Category.Item:
          return getMessage(index, message_item, getLanguageIndexItem);
        case Category.ItemCommentary:
          return getMessage(index, message_item, getLanguageIndexItem, 1);
        case Category.Monster:
          return getMessage(index, message_monster, getLanguageIndex);
      }

      return string.Concat("Message not found.", category, index);
    }

    /// <summary>
    /// Item rows hold two columns per language after two leading columns, name then commentary:
    /// Japanese uses 2 and 3, English 4 and 5.
    /// </summary>
    static int getLanguageIndexItem(int offset)
    {
      return (int)language * 2 + offset + 2;
    }
    /// <summary>
    /// One column per language after two leading columns: Japanese is column 2, English column 3.
    /// </summary>
    static int getLanguageIndex(int offset)
    {
      return (int)language + offset + 2;
    }

    /// <summary>
    /// index is 1-based, so index 1 reads target[0]; 0 or less and anything past Count give error
    /// strings instead of throwing.
    /// </summary>
    static string getMessage(int index, List<string[]> target, Func<int, int> func, int offset = 0)
    {
      if (target == null)
      {
        return "List is empty.";
      }
      if (index - 1 < 0)
      {
        return "Index negative.";
      }
      if (index - 1 >= target.Count)
      {
        return "Index overflow";
      }
      var m = target[index - 1];
      if(m == null)
      {
        return "Language is empty.";
      }

      var idx = func(offset);
      if (idx >= m.Length)
      {
        return "Language overflow.";
      }
      // English texts in the Message file store commas as '%', because commas separate cells.
      if(language == Language.English && target == messages)
      {
        return m[idx].Replace('%', ',');
      }
      else
      {
        return m[idx];
      }
    }
  }
}
