/*
 * Arrow-trap asset: enemy parameters plus an inspector-assigned sprite array.
 */
using UnityEngine;

namespace app
{
    [CreateAssetMenu(menuName = "Resource/TrapArrowParameterResource", fileName = "TrapArrowParameterResource")]
    public class TrapArrowParameterResource : EnemyParameterResource {

        [SerializeField]  public Sprite[] Sprites;
        
    }
}
