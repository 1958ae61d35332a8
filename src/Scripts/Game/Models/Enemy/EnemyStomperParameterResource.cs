using UnityEngine;

namespace app
{
    // 突進する敵のパラメータ(フレーム単位)
    [CreateAssetMenu(menuName = "Resource/EnemyStomperParameterResource", fileName = "EnemyStomperParameterResource")]
    public class EnemyStomperParameterResource : EnemyParameterResource
    {
        //突進を続けるフレーム数
        [SerializeField]
        public float AttackContinueFrame = 90.0f;

        //突進後に休むフレーム数
        [SerializeField]
        public float IdleFrame = 60.0f;
    }
}
