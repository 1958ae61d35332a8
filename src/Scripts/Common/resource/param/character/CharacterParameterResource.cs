using UnityEngine;

namespace app
{
    // キャラクター共通パラメータ(押し合い判定)
    [CreateAssetMenu(menuName = "Resource/CharacterParameterResource", fileName = "CharacterParameterResource")]
    public class CharacterParameterResource : ScriptableObject
    {
        //押し合い判定の半径(0以下で押し合いなし)
        [SerializeField]
        public float PressRadius = 0.4f;

        //押し合い判定の中心のずれ
        [SerializeField]
        public Vector3 PressOffset = Vector3.zero;

        //押し合いの重さ
        [SerializeField]
        public float DefaultWeight = 1.0f;
    }
}
