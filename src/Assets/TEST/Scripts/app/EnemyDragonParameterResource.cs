/*
 * Asset type with no members of its own, created from the Resource menu.
 */
using UnityEngine;

namespace app {
	[CreateAssetMenu(menuName = "Resource/EnemyDragonParameterResource", fileName = "EnemyDragonParameterResource")]
	public class EnemyDragonParameterResource : EnemyParameterResource {

	}
}
