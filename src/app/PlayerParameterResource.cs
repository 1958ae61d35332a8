/*
 * Asset type for player parameters, adding nothing to CharacterParameterResource.
 */
using UnityEngine;

namespace app
{
    [CreateAssetMenu(menuName = "Resource/PlayerParameterResource", fileName = "PlayerParameterResource")]
    public class PlayerParameterResource : CharacterParameterResource
    {
    }
}
