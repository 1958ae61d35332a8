/*
 * Each property forwards a fixed category and index to TextManager.getText on every read, so
 * nothing is cached and callers get whatever getText returns at that moment. The outer class holds
 * the Word category. The nested classes group the SkillShop and BaseShop categories under their
 * own names. Indices follow declaration order starting at 0.
 */
using UnityEngine;

namespace app {
  public static class Message {
    public static string player { get { return TextManager.getText(TextManager.Category.Word, 0); } }
    public static string portion { get { return TextManager.getText(TextManager.Category.Word, 1); } }
    public static string wepAttack { get { return TextManager.getText(TextManager.Category.Word, 2); } }
    public static string stamina { get { return TextManager.getText(TextManager.Category.Word, 3); } }
    public static string life { get { return TextManager.getText(TextManager.Category.Word, 4); } }
    public static string favorite { get { return TextManager.getText(TextManager.Category.Word, 5); } }
    public static string luck { get { return TextManager.getText(TextManager.Category.Word, 6); } }

    /// <summary>
    /// Shop texts for skills, indices 0 to 6; the stat names repeat those at the top level but come
    /// from the SkillShop category.
    /// </summary>
    public static class SkillShop {
      public static string title { get { return TextManager.getText(TextManager.Category.SkillShop, 0); } }
      public static string portion { get { return TextManager.getText(TextManager.Category.SkillShop, 1); } }
      public static string str { get { return TextManager.getText(TextManager.Category.SkillShop, 2); } }
      public static string luck { get { return TextManager.getText(TextManager.Category.SkillShop, 3); } }
      public static string life { get { return TextManager.getText(TextManager.Category.SkillShop, 4); } }
      public static string stamina { get { return TextManager.getText(TextManager.Category.SkillShop, 5); } }
      public static string favorite { get { return TextManager.getText(TextManager.Category.SkillShop, 6); } }
    }

    /// <summary>
    /// Base shop texts, indices 0 to 3, read from the BaseShop category.
    /// </summary>
    public static class BaseShop {
      public static string title { get { return TextManager.getText(TextManager.Category.BaseShop, 0); } }
      public static string nSkillPoints { get { return TextManager.getText(TextManager.Category.BaseShop, 1); } }
      public static string buySkillPoint { get { return TextManager.getText(TextManager.Category.BaseShop, 2); } }
      public static string dontHaveMoney { get { return TextManager.getText(TextManager.Category.BaseShop, 3); } }
    }
  }
}
