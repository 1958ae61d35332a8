/*
 * Inspector-editable asset of tuning constants. It holds base values, rates and per-level rates
 * for player and enemy attack, HP and experience, plus weight settings, fixed experience values
 * and an ending level. Instances are created from the Resource/MasterTableResource asset menu.
 */
using UnityEngine;

namespace app
{
    [CreateAssetMenu(menuName = "Resource/MasterTableResource", fileName = "MasterTableResource")]
    public class MasterTableResource : ScriptableObject
    {
        /// <summary>
        /// Values stored in an asset take precedence over these initializers, which only seed newly
        /// created assets.
        /// </summary>
        [SerializeField] public float PlayerAttackBase = 5;
        [SerializeField] public float PlayerAttackRate = 1.04f;
        [SerializeField] public float PlayerAttackLevelRate = 1;
        [SerializeField] public float PlayerHPBase = 15;
        [SerializeField] public float PlayerHPRate = 1.09f;
        [SerializeField] public float PlayerHPLevelRate = 15;

        [SerializeField] public float PlayerFixExpValue = 19872;

        [SerializeField] public float EnemyFixExpValue = 55;

        [SerializeField] public int WeightBase = 50;
        [SerializeField] public int WeightLevelRate = 5;

        [SerializeField] public float ExpBase = 70;
        [SerializeField] public float ExpRate = 1.18f;
        [SerializeField] public float ExpLevelRate = 1.11f;

        [SerializeField] public float EnemyExpBase = 11;
        [SerializeField] public float EnemyExpRate = 1.11f;
         

        [SerializeField] public float EnemyHpBase = 15;
        [SerializeField] public float EnemyHpRate = 1.11f;
        [SerializeField] public float EnemyHpLevelRate = 15;
        [SerializeField] public float EnemyAttackBase = 3;
        [SerializeField] public float EnemyAttackRate = 1.12f;
        [SerializeField] public float EnemyAttackLevelRate = 1.5f;

        [SerializeField] public float EndingLevel = 50;
    }
}
