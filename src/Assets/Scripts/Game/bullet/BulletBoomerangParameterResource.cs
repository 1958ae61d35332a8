/*
 * Inspector-edited asset for boomerang bullets. Its values are plain public fields, with durations
 * counted in frames and speeds in pixels per frame.
 */
using UnityEngine;

namespace app
{
    // ブーメラン弾のパラメータ(時間はフレーム、速度はピクセル/フレーム)
    [CreateAssetMenu(menuName = "Resource/BulletBoomerangParameterResource", fileName = "BulletBoomerangParameterResource")]
    public class BulletBoomerangParameterResource : ScriptableObject
    {
        //行って戻るまでの時間
        [SerializeField]
        public float Duration = 60.0f;

        [SerializeField]
        public float MoveSpeed = 3.0f;

        //見た目の回転速度(度/フレーム)
        [SerializeField]
        public float RotateSpeed = 20.0f;

        [SerializeField]
        public int CollisionID = 0;
    }
}
