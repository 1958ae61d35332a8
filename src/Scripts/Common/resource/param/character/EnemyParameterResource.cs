/*
 * A ScriptableObject asset, made from the Resource menu, that holds the tuning for one enemy:
 * flags, multipliers for HP, experience and damage, detection and chase ranges, attack timing,
 * unique drops and category.
 */
using System;
using UnityEngine;
using app.manager;

namespace app
{
	[CreateAssetMenu(menuName = "Resource/EnemyParameterResource",fileName = "EnemyParameterResource")]
	public class EnemyParameterResource : CharacterParameterResource
	{
		[Flags]
		public enum Flag
		{
			None = 0,
			NoKnockBack = 1 << 0,
			NoKey = 1 << 1
		}

		[SerializeField]
		public Flag EnemyFlag;

		/// <summary>
		/// True when any bit of f is set. For example, isFlag(NoKnockBack | NoKey) is true if only
		/// NoKey is set, and isFlag(None) is always false.
		/// </summary>
		public bool isFlag( Flag f )
		{
			return ( EnemyFlag & f ) != 0;
		}
		
		//HP増加率
		[SerializeField]
		public float HPRate = 1.0f;

		[SerializeField]
		public float MoveSpeed = 2.0f;

		//ダークポイント
		[SerializeField]
		public float DP = 100.0f;
		//ダークポイント回復率
		[SerializeField]
		public float DPRecovery = 0.5f;
		
		//経験値獲得倍率
		[SerializeField]
		public float ExpRate = 1.0f;

		[SerializeField]
		public float SearchRange = 7f;
		[SerializeField]
		public float LostRange = 10f;
		[SerializeField]
		public float LostTimer = 300;
		/// <summary>
		/// Measured in blocks through block(). EnemyShockWave chases only beyond ChaseRange + 0.5,
		/// so the default 1.5 starts the chase at 2.0.
		/// </summary>
		[SerializeField]
		public float ChaseRange = 1.5f;
		
		//攻撃までの時間
		[SerializeField]
		public float AttackTiming = 90f;

		// 固有ドロップアイテム
		[SerializeField]
		public Inventory.Material[] UniqueDrop = { Inventory.Material.Strength1,Inventory.Material.Strength2,};

		//ダメージ倍率（物理）
		[SerializeField]
		public float DamageRateAttack = 1.0f;
		//ダメージ倍率（魔法）
		[SerializeField]
		public float DamageRateMagic = 1.0f;
		//ダメージ倍率（炎）
		[SerializeField]
		public float ElementRateFire = 1.0f;
		//ダメージ倍率（氷）
		[SerializeField]
		public float ElementRateIce = 1.0f;
		//ダメージ倍率（雷）
		[SerializeField]
		public float ElementRateThunder = 1.0f;

		//エネミーカテゴリ
		[SerializeField]
		public EnemyManager.EnemyCategory Category = EnemyManager.EnemyCategory.Goblin;
	}
}
