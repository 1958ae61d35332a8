/*
 * Tilemap tile with extra authored data; a GrassIndex of zero or more marks the tile as reapable.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
namespace app {
	public class CustomTile : Tile {
		public enum TileAttribute {
			None,
			Ground,
			Brick,
			Grass,
			Wood,
			Flame,
			Wall,
			Material,
			Mixed,
		}
		[SerializeField]	public int GrassIndex		=	-1;
		public bool isReapable => (GrassIndex >= 0);
		[SerializeField]	public int SEID		=	-1;
		[SerializeField]	public bool	Lighting;
		[SerializeField]	public TileAttribute Attribute = TileAttribute.Ground;
	}
}
