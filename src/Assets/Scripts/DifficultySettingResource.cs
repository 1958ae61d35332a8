using UnityEngine;

namespace app
{
    // ゲーム全体の難易度調整(MasterTableの計算式に掛かる倍率)
    [CreateAssetMenu(menuName = "Resource/DifficultySettingResource", fileName = "DifficultySettingResource")]
    public class DifficultySettingResource : ScriptableObject
    {
        //敵の体力
        [SerializeField] public float EnemyHPRate = 1.0f;
        //敵の攻撃力
        [SerializeField] public float EnemyAttackRate = 1.0f;
        //敵を倒した時の経験値
        [SerializeField] public float EnemyExpRate = 1.0f;
        //宝箱、敵のドロップ率
        [SerializeField] public float DropRate = 1.0f;
        //拾うコインの額
        [SerializeField] public float CoinRate = 1.0f;
    }
}
