/*
 * Stores a serializable list of CollisionData as a ScriptableObject asset, made from the Resource
 * menu and looked up by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    // 当たり判定の一覧(CollisionContollerがインデックスで参照する)
    [CreateAssetMenu(menuName = "Resource/CollisionResource", fileName = "CollisionResource")]
    public class CollisionResource : ScriptableObject
    {
        [SerializeField]
        public List<CollisionData> CollisionList = new List<CollisionData>();
    }
}
