/*
 * Asset, created from the Unity asset menu, holding the tiles, trap and extra prefabs, grass
 * effects, lighting colors and a BGM number for one dungeon look. Each Obstacle groups the tiles
 * for one kind of terrain patch by corner and edge position. It also holds extra overlay rows,
 * random variants for the center tile, and ornaments. Fields are public and serialized so the
 * inspector edits them directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace app
{
    // ダンジョンのマップチップ(タイル)と配置物の設定。GameManagerがステージ毎に読み込む
    [CreateAssetMenu(menuName = "Resource/MapChipResource", fileName = "MapChipResource")]
    public class MapChipResource : ScriptableObject
    {
        public enum ChipWallType
        {
            Normal,
            Cave,
        }

        public enum ChipTrapType
        {
            Normal,
            Normal_NoCollision,
            Wall,   // 部屋の壁に置き、部屋の中へ向ける(RoomGenerator.fillWallTraps)
        }

        // 障害物(9方向+端の組み合わせ)のタイル
        // L/C/R:左/中/右、T/C/B:上/中/下、O:単独の向き
        [System.Serializable]
        public class Obstacle
        {
            /// <summary>
            /// These nine tiles form a 3x3 layout of corners, edges and interior. LT is the
            /// top-left corner, CC the center and RB the bottom-right corner.
            /// </summary>
            public TileBase LT;
            public TileBase CT;
            public TileBase RT;
            public TileBase LC;
            public TileBase CC;
            public TileBase RC;
            public TileBase LB;
            public TileBase CB;
            public TileBase RB;

            public TileBase LO;
            public TileBase RO;
            public TileBase TO;
            public TileBase BO;
            public TileBase LRO;
            public TileBase TBO;
            public TileBase NO;

            // 上段の2段目と下端の重ね
            public TileBase CT2;
            public TileBase LT2;
            public TileBase LT2L;
            public TileBase RT2;
            public TileBase RT2R;
            public TileBase CB2;
            public TileBase CB3;

            // CCのランダムな置き換え
            public List<TileBase> CCRnd = new List<TileBase>();
            // 飾り
            public TileBase[] Ornament = new TileBase[0];
        }

        /// <summary>
        /// The four terrain sets share the Obstacle layout. Each starts as an empty instance, so a
        /// newly created asset never holds a null set.
        /// </summary>
        [SerializeField] public Obstacle Ground = new Obstacle();
        [SerializeField] public Obstacle ObstacleRnd = new Obstacle();
        [SerializeField] public Obstacle WaterObstacle = new Obstacle();
        [SerializeField] public Obstacle DamageFloor = new Obstacle();

        [SerializeField] public ChipWallType WallType = ChipWallType.Normal;
        [SerializeField] public TileBase WallTile;
        [SerializeField] public TileBase SingleItemWater;

        /// <summary>
        /// The arrays default to empty rather than null, so looping over an unconfigured asset
        /// simply does nothing.
        /// </summary>
        [SerializeField] public TileBase[] Trees = new TileBase[0];
        [SerializeField] public TileBase[] TreesWater = new TileBase[0];
        [SerializeField] public bool IsSmallTree = false;

        [SerializeField] public ChipTrapType TrapType = ChipTrapType.Normal;
        [SerializeField] public GameObject[] Traps = new GameObject[0];

        [SerializeField] public GameObject Exit;
        [SerializeField] public GameObject[] AdditionalObjects = new GameObject[0];
        [SerializeField] public GameObject[] AdditionalObjectsCam = new GameObject[0];
        [SerializeField] public PooledObject[] GrassEffects = new PooledObject[0];

        [SerializeField] public Color LightColor = Color.white;
        [SerializeField] public Color SolidColor = Color.black;
        [SerializeField] public float LightingOffset = 0.0f;

        [SerializeField] public int BGM = 0;

        //最終フロアの次のエリア(Endでステージクリア)
        [SerializeField] public StageDef.Area NextArea = StageDef.Area.End;
    }
}
