using UnityEngine;

namespace app
{
    // 植物の敵のパラメータ
    [CreateAssetMenu(menuName = "Resource/EnemyPlantParameterResource", fileName = "EnemyPlantParameterResource")]
    public class EnemyPlantParameterResource : EnemyParameterResource
    {
    }
}
