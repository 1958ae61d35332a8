/*
 * Asset holding only data: flight time, arc height, collision group and landing sound of a bullet
 * that flies in an arc.
 */
using UnityEngine;

namespace app
{
    // 放物線を描く弾のパラメータ(時間はフレーム、高さはブロック単位)
    [CreateAssetMenu(menuName = "Resource/BulletParabolaParameterResource", fileName = "BulletParabolaParameterResource")]
    public class BulletParabolaParameterResource : ScriptableObject
    {
        [SerializeField]
        public float Duration = 60.0f;

        [SerializeField]
        public float Height = 2.0f;

        [SerializeField]
        public int CollisionID = 0;

        //着弾時のSE
        [SerializeField]
        public int SETable = 0;

        /// <summary>
        /// Read together with SETable to pick the landing sound.
        /// </summary>
        [SerializeField]
        public int SEID = 0;
    }
}
