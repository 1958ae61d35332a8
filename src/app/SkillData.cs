/*
 * Works out the player's skill-driven parameters from the skills learned. applySkillPower first
 * puts every value back to its base through initialize, then walks the master skill list and, for
 * each skill the user data says is learned, raises the value that the skill's type maps to.
 * Because of the reset, calling it again gives the same result instead of stacking bonuses.
 */
namespace app {
  /// <summary>
  /// スキルパラメータをまとめたデータ
  /// </summary>
  public class SkillData {
    public int portionNum { get; private set; }
    public int mp { get; set; }
    public int inventory { get; set; }
    public int storage { get; set; }
    public int favoriteNum { get; private set; }
    public float luckRate { get; set; }
    public bool guts { get; set; }
    public bool justGuard { get; set; }

    /// <summary>
    /// Also swaps in a new artsLevel array, so an array taken from artsLevel before this call keeps
    /// the old levels.
    /// </summary>
    private void initialize() {
      portionNum = 1;
      favoriteNum = 1;
      luckRate = 1.0f;
      mp = 0;
      inventory = 10;
      storage = 20;
      guts = false;
      justGuard = false;
      artsLevel = new int[ 11 ];
    }


    /// <summary>
    /// 実際に使用するパラメータに必要な値をセットする
    /// </summary>
    public void applySkillPower() {
      initialize();
      var userData = Singleton<SystemManager>.Instance.userData;

      for ( int i = 0; i < MasterTable.skillCount; i++ ) {
        //習得してなければとばす
        if ( !userData.hasSkill( i ) ) continue;
        // Bonuses stack once per learned skill: two Luck skills give luckRate 1.10, three
        // Inventory skills give 10 + 12 = 22, one Storage skill gives 30. Types with no case are
        // ignored, and favoriteNum is never raised here, so it stays 1.
        switch ( MasterTable.skillList[ i ].type ) {
          case MasterTable.SkillType.Luck:
            luckRate += 0.05f;
            break;
          case MasterTable.SkillType.Portion:
            portionNum++;
            break;
          case MasterTable.SkillType.Inventory:
            inventory += 4;
            break;
          case MasterTable.SkillType.Storage:
            storage += 10;
            break;
          case MasterTable.SkillType.Stamina:
            mp += 1;
            break;
          case MasterTable.SkillType.Guts:
            guts = true;
            break;
          case MasterTable.SkillType.JustGuard:
            justGuard = true;
            break;
          case MasterTable.SkillType.BareArts:
            // Each arts skill adds one level at the slot given by its arts type's enum value.
            artsLevel[ (int)ItemData.ArtsType.Bare ]++;
            break;
          case MasterTable.SkillType.SwordArts:
            artsLevel[ (int)ItemData.ArtsType.Sword ]++;
            break;
          case MasterTable.SkillType.SpearArts:
            artsLevel[ (int)ItemData.ArtsType.Spear ]++;
            break;
          case MasterTable.SkillType.DaggerArts:
            artsLevel[ (int)ItemData.ArtsType.Dagger ]++;
            break;
          case MasterTable.SkillType.WhipArts:
            artsLevel[ (int)ItemData.ArtsType.Whip ]++;
            break;
          case MasterTable.SkillType.BowArts:
            artsLevel[ (int)ItemData.ArtsType.Bow ]++;
            break;
          case MasterTable.SkillType.HammerArts:
            artsLevel[ (int)ItemData.ArtsType.Hammer ]++;
            break;
          case MasterTable.SkillType.FireRuneArts:
            artsLevel[ (int)ItemData.ArtsType.FireRune ]++;
            break;
          case MasterTable.SkillType.ThunderRuneArts:
            artsLevel[ (int)ItemData.ArtsType.ThunderRune ]++;
            break;
          case MasterTable.SkillType.IceRuneArts:
            artsLevel[ (int)ItemData.ArtsType.IceRune ]++;
            break;
          case MasterTable.SkillType.BoomerangArts:
            artsLevel[ (int)ItemData.ArtsType.Boomerang ]++;
            break;
        }
      }
    }
    /// <summary>
    /// One level per ItemData.ArtsType value, indexed by that value cast to int.
    /// </summary>
    public int[] artsLevel { get; set; } = new int[ 11 ];
  }
}
