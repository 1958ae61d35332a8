using UnityEngine;

namespace app
{
    // 爆弾を投げる敵のパラメータ(範囲はブロック単位)
    [CreateAssetMenu(menuName = "Resource/BommerParameterResource", fileName = "BommerParameterResource")]
    public class BommerParameterResource : EnemyParameterResource
    {
        //この距離まで近づいたら攻撃する
        [SerializeField]
        public float AttackRange = 5.0f;

        //この距離より近づかれたら逃げる
        [SerializeField]
        public float EscapeRange = 2.0f;

        //逃げ終わる距離
        [SerializeField]
        public float EscapeFinishRange = 4.0f;
    }
}
