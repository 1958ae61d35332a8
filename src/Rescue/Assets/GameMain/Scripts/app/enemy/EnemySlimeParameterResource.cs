using UnityEngine;

namespace app
{
    // スライムのパラメータ
    [CreateAssetMenu(menuName = "Resource/EnemySlimeParameterResource", fileName = "EnemySlimeParameterResource")]
    public class EnemySlimeParameterResource : EnemyParameterResource
    {
    }
}
