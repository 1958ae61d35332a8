/*
 * Adds shielder-specific tunables to EnemyParameterResource: attack range, shield HP multiplier
 * and escape range, defaulting to 1.5, 5 and 7.
 */
using UnityEngine;

namespace app
{
    [CreateAssetMenu(menuName = "Resource/ShielderParameterResource", fileName = "ShielderParameterResource")]
    public class ShielderParameterResource : EnemyParameterResource
    {
        /// <summary>攻撃の射程です。</summary>
        [SerializeField] public float AttackRange = 1.5f;

        /// <summary>耐久力の倍率です。</summary>
        [SerializeField] public float ShieldHPRate = 5f;
        [SerializeField] public float EscapeRange = 7f;

    }
}
