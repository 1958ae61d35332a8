using UnityEngine;

namespace app
{
    // 経路探索の設定(AStarControllerが保持する)
    [CreateAssetMenu(menuName = "Resource/AStarResource", fileName = "AStarResource")]
    public class AStarResource : ScriptableObject
    {
    }
}
