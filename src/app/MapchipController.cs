/*
 * Declares room shape kinds and holds a tilemap reference assigned in the editor.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace app {
	public class MapchipController : MonoBehaviour {
		public enum RoomType {
			Small,
			Horizontal,
			Vertical,
			Large
		}

		[SerializeField] private Tilemap TargetMap;
	}
}
