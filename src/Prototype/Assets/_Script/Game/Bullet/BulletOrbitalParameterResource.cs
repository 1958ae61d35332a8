/*
 * Asset holding only data for a bullet that circles a point: turn speed, radius, lifetime, and the
 * ids used for its hits and its finishing effect and sound.
 */
using UnityEngine;

namespace app
{
    // 周回する弾のパラメータ(半径はブロック単位、-1は「なし」)
    [CreateAssetMenu(menuName = "Resource/BulletOrbitalParameterResource", fileName = "BulletOrbitalParameterResource")]
    public class BulletOrbitalParameterResource : ScriptableObject
    {
        //角速度(ラジアン/フレーム)
        [SerializeField]
        public float Speed = 0.05f;

        /// <summary>
        /// With the default Speed of 0.05 rad per frame one full turn takes about 126 frames, so
        /// the default Life of 300 gives about 2.4 turns.
        /// </summary>
        [SerializeField]
        public float Radius = 2.0f;

        //寿命(フレーム、0以下で無限)
        [SerializeField]
        public float Life = 300.0f;

        [SerializeField]
        public int CollisionID = 0;

        [SerializeField]
        public int DamageCollisionID = -1;

        [SerializeField]
        public int FinishEffect = -1;

        [SerializeField]
        public int FinishSETable = 0;

        [SerializeField]
        public int FinishSE = 0;
    }
}
