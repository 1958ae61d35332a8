using UnityEngine;

namespace app
{
    // 近接攻撃する敵のパラメータ(EnemyAttacker, EnemyKnight, EnemyWood)
    [CreateAssetMenu(menuName = "Resource/AttackerParameterResource", fileName = "AttackerParameterResource")]
    public class AttackerParameterResource : EnemyParameterResource
    {
    }
}
