/*
 * Gives shared SEManager sound types names by their role for characters, such as a missed attack
 * or an enemy's death.
 */
using app.manager;

namespace app
{
    /// <summary>キャラクター共通の SE</summary>
    public static class Character_Common
    {
        public const SEManager.SEType Attack_Miss = SEManager.SEType.AttackSword;
        public const SEManager.SEType Enemy_Dead1 = SEManager.SEType.EnemyDie;
        public const SEManager.SEType Enemy_Dead2 = SEManager.SEType.Explode00;
    }
}
