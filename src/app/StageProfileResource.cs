/*
 * Asset describing a stage: an ordered array of floor settings, arena enemy sets, a filter index,
 * unique tilemap layouts and extra objects. Each floor lists regular and elite enemy prefabs with
 * integer weights. It also sets the room count, enemy level and count, trap and random-size flags,
 * and color and BGM indices.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;


namespace app
{
    [CreateAssetMenu(menuName = "Resource/StageProfileResource", fileName = "StageProfileResource")]
    public class StageProfileResource : ScriptableObject
    {
        [System.Serializable]
        public class FloorData
        {
            [SerializeField]
            public EnemyWork[] Enemies;

            [SerializeField]
            public EnemyWork[] Elites;

            [SerializeField] public int RoomCount = 8;

            [SerializeField]
            public int EnemyLevel = 1;

            [SerializeField]
            public int EnemyCount = 3;

            [SerializeField]
            public bool GenerateTrap;

            /// <summary>
            /// ColorIndex and BGM start at -1, which is outside any valid array index, for floors
            /// that leave them unset.
            /// </summary>
            [SerializeField]
            public int ColorIndex = -1;
            
            [SerializeField]
            public int BGM = -1;

            [SerializeField]
            public bool UseRandomFloorSize;
        }

        [System.Serializable]
        public class EnemyWork
        {
            [SerializeField]
            public GameObject Enemy;

            /// <summary>
            /// Every enemy prefab entry carries an integer weight, 100 for new entries.
            /// </summary>
            [SerializeField]
            public int Weight = 100;
        }

        [System.Serializable]
        public class ArenaData
        {
            [SerializeField]
            public GameObject[] Enemy;

#pragma warning disable CS0414
            [SerializeField]
            string Text = "";
#pragma warning restore CS0414
        }

        [System.Serializable]
        public class UniqueMapWork
        {
#pragma warning disable CS0414
            [SerializeField]
            string Comment = "";
#pragma warning restore CS0414

            [SerializeField]
            public Tilemap Base;

            [SerializeField]
            public Tilemap Upper;
        }

        /// <summary>
        /// One entry per floor, in order.
        /// </summary>
        [SerializeField]
        public FloorData[] Floors;

        [SerializeField]
        public ArenaData[] Arena;

        [SerializeField]
        public int FilterIndex;

        [SerializeField]
        public List<UniqueMapWork> UniqueMaps = new List<UniqueMapWork>();

        [SerializeField]
        public List<GameObject> AdditionalObjects = new List<GameObject>();
    }

}
