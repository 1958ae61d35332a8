/*
 * Asset holding only data for a straight-flying bullet: range, speed, collision group and flags
 * for what it does on walls, terrain, guards and hits.
 */
using UnityEngine;

namespace app
{
    // 直進する弾のパラメータ(距離はブロック、速度はブロック/フレーム)
    [CreateAssetMenu(menuName = "Resource/BulletStraightParameterResource", fileName = "BulletStraightParameterResource")]
    public class BulletStraightParameterResource : ScriptableObject
    {
        [SerializeField]
        public float Distance = 10.0f;

        /// <summary>
        /// With the defaults, a Distance of 10 blocks at 0.25 blocks per frame takes 40 frames.
        /// </summary>
        [SerializeField]
        public float Speed = 0.25f;

        [SerializeField]
        public int Collision = 0;

        //ガードされた時の扱い
        [SerializeField]
        public app.bullet.Bullet.EvadeType Evade = app.bullet.Bullet.EvadeType.None;

        //壁に当たったら消える
        [SerializeField]
        public bool CheckWallHit = true;

        //地形(障害物)に当たったら消える
        [SerializeField]
        public bool CheckTerrainHit = false;

        //当たっても消えずに残り続ける
        [SerializeField]
        public bool Const = false;

        //当たっても貫通する
        [SerializeField]
        public bool Penetrate = false;

        //はね返せる
        [SerializeField]
        public bool Reflectable = false;

        //消える時にパーティクルを止める
        [SerializeField]
        public bool StopParticle = false;
    }
}
