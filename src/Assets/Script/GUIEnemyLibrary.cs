/*
 * Builds the enemy library screen. On start it reads a binary table that says where each enemy
 * appears and what it drops. It then works out from scenario progress which stages and
 * difficulties are unlocked, and creates one row per listed enemy; the row shows its image and
 * name only when unlocked. Clicking a row fills the stage and material texts from the same tables,
 * filtered by the same unlock flags. openFlags, difficulties and enemyInfo are filled once in
 * setup and only read afterwards by onSelected, and Data, enemyInfo and the monster text ids share
 * one index.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace app
{
    public class GUIEnemyLibrary : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry per enemy index; a boss entry is listed even without appearance data,
        /// and its Stage alone decides whether it is unlocked.
        /// </summary>
        [System.Serializable]
        private class EnemyData
        {
            public Sprite Image;
            public EnemyParameterResource Parameter;
            public GameDef.StageType Stage;
            public bool IsBoss;
        }

        /// <summary>
        /// Per-enemy data read from the file; stages and materials stay null when the file gives
        /// none for that enemy.
        /// </summary>
        public struct EnemyInfo
        {
            public app.manager.EnemyManager.EnemyCategory category;
            /// <summary>
            /// Slot j is treated by onSelected as the drop for difficulty j.
            /// </summary>
            public Inventory.Material[] materials;
            public List<(GameDef.Difficulty, GameDef.StageType)> stages;
            public bool isOpened; //データベースへは表示する
        }

        [SerializeField]
        private GUIEnemyLibraryElement ElementPrefab = default;
        [SerializeField]
        private Transform Content = default;
        [SerializeField]
        private Text StageInfo = default;
        [SerializeField]
        private Text MaterialInfo = default;
        [SerializeField]
        private EnemyData[] Data = default;
        /// <summary>
        /// Indexed by stage type value; set in setup from each stage's first non-Normal setting.
        /// </summary>
        private bool[] openFlags { get; } = new bool[10];
        private bool[] difficulties { get; } = new bool[(int)GameDef.Difficulty.Max];
        private StringBuilder builder { get; } = new StringBuilder();
        /// <summary>
        /// Because this is an array, setup can assign fields of enemyInfo[i] in place; the same
        /// assignments would not compile on a List of this struct.
        /// </summary>
        private EnemyInfo[] enemyInfo { get; set; } = new EnemyInfo[54];

        private string filePath { get; } = Path.Combine(Application.streamingAssetsPath, "EnemyLibrary.dat");

        /// <summary>
        /// Started by name from Start, so renaming this method silently stops the library from
        /// loading. When the path is a URL it is fetched with a web request, otherwise read from
        /// disk, and either way the bytes go to setup.
        /// </summary>
        private IEnumerator Example()
        {
            //読み込み
            if (filePath.Contains("://"))
            {
                var www = UnityWebRequest.Get(filePath);
                // Waits for the request to finish before its downloaded data is read.
                yield return www.SendWebRequest();
                using (var memoryStream = new MemoryStream(www.downloadHandler.data))
                {
                    setup(memoryStream);
                }
            }
            else
            {
                using (var memoryStream = new MemoryStream(File.ReadAllBytes(filePath)))
                {
                    setup(memoryStream);
                }
            }
        }

        /// <summary>
        /// Fills the unlock flags, parses the table from stream, then creates and sorts the rows.
        /// </summary>
        private void setup(Stream stream)
        {
            //難易度解放状況を取得
            for (int i = 0; i < 10; i++)
            {
                // Only the first non-null, non-Normal setting of stage i counts because of the
                // break; a stage with none keeps its flag false.
                for (int j = 0; j < MasterTable.settings.GetLength(1); j++)
                {
                    var set = MasterTable.settings[i, j];
                    if (set != null && set.difficulty != GameDef.Difficulty.Normal)
                    {
                        openFlags[i] = Singleton<SystemManager>.Instance.scenario.isProgress(set.activeSenario, set.progress);
                        break;
                    }
                }
            }

            // Normal is always available, while Hard and Cosmos follow scenario progress.
            difficulties[(int)GameDef.Difficulty.Normal] = true;
            difficulties[(int)GameDef.Difficulty.Hard] = Singleton<SystemManager>.Instance.scenario.isProgress(Scenario.ScenarioFlag.MainScenario03_Ruin, 2);
            difficulties[(int)GameDef.Difficulty.Cosmos] = Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainSenarioEnd);


            // Layout: an int enemy count, then per enemy an int stage count, that many
            // (difficulty, stage) int pairs, an int material count and that many material ints.
            using (var reader = new BinaryReader(stream))
            {
                //モンスターの出現ダンジョン
                var enemyNum = reader.ReadInt32();
                for (int i = 0; i < enemyNum; i++)
                {
                    var count = reader.ReadInt32();
                    // With no stages, the material-count int is still read and dropped so the
                    // reader stays aligned, and the enemy gets neither stages nor materials.
                    if (count == 0)
                    {
                        reader.ReadInt32();
                        continue;
                    }
                    enemyInfo[i].stages = new List<(GameDef.Difficulty, GameDef.StageType)>();
                    for (int j = 0; j < count; j++)
                    {
                        enemyInfo[i].stages.Add(((GameDef.Difficulty)reader.ReadInt32(), (GameDef.StageType)reader.ReadInt32()));
                    }

                    //モンスターの素材
                    var count2 = reader.ReadInt32();
                    if (count2 == 0)
                    {
                        //モンスターに素材はない
                        continue;
                    }
                    // Sized by the number of difficulties; a count2 of 2 fills the Normal and Hard
                    // slots, and later slots keep the enum's zero value.
                    enemyInfo[i].materials = new Inventory.Material[(int)GameDef.Difficulty.Max];
                    for (int j = 0; j < count2; j++)
                    {
                        enemyInfo[i].materials[j] = (Inventory.Material)reader.ReadInt32();
                    }
                }
            }

            var list = new List<Transform>();

            //リストを生成
            for (int i = 0; i < Data.Length; i++)
            {
                var data = Data[i];
                // Entries without a sprite never get a row.
                if (data == null || data.Image == null)
                {
                    continue;
                }
                // Non-boss enemies with no appearance data are skipped, except index 40, which is
                // listed regardless.
                if (enemyInfo[i].stages == null && !data.IsBoss && i != 40)
                {
                    continue;
                }
                var element = Instantiate<GUIEnemyLibraryElement>(ElementPrefab, Content);
                // Copies the loop variable so each click handler keeps its own index instead of
                // the last value of i.
                var index = i;
                element.Selected.OnClickAsObservable().Subscribe(_ => onSelected(index)).AddTo(gameObject);

                var isOpen = false;
                // Index 40 unlocks with openFlags[1], bosses with their own stage's flag, and
                // other enemies when any appearance has both its stage and its difficulty
                // unlocked.
                if (i == 40)
                {
                    if (openFlags[1])
                    {
                        isOpen = true;
                    }
                }
                else if (data.IsBoss)
                {
                    // Bosses are collected so they can be moved to the end after all rows exist.
                    list.Add(element.transform);
                    if (openFlags[(int)data.Stage])
                    {
                        isOpen = true;
                    }
                }
                else
                {
                    for (int j = 0; j < enemyInfo[i].stages.Count; j++)
                    {
                        if (openFlags[(int)enemyInfo[i].stages[j].Item2] && difficulties[(int)enemyInfo[i].stages[j].Item1])
                        {
                            isOpen = true;
                            break;
                        }
                    }
                }

                // A locked row keeps the prefab's look with no name, and its isOpened stays false
                // so selecting it clears the texts.
                if (isOpen)
                {
                    enemyInfo[i].isOpened = true;
                    element.EnemyImage.sprite = data.Image;
                    element.EnemyImage.SetNativeSize();
                    // Monster names start at text id 2, so enemy index 5 shows id 7.
                    element.Name.text = TextManager.getText(TextManager.Category.Monster, i + 2);

                    //画像のサイズによって調整
                    var rect = element.EnemyImage.rectTransform;
                    var size = rect.sizeDelta;
                    // Shrinks the larger side to 48 and keeps the aspect ratio: 96x64 gives an
                    // aspect of 48/96 = 0.5 and becomes 48x32, while 30x40 is left alone.
                    if (size.x > 48f || size.y > 48f)
                    {
                        var aspect = 1f;
                        if (rect.sizeDelta.x > rect.sizeDelta.y)
                        {
                            aspect = 48f / rect.sizeDelta.x;
                        }
                        else
                        {
                            aspect = 48f / rect.sizeDelta.y;
                        }
                        size.x *= aspect;
                        size.y *= aspect;
                        rect.sizeDelta = size;
                    }
                }
            }

            //ラスボスとウェルは最後へ
            foreach (var item in list)
            {
                // Moving each boss last in list order keeps the bosses in their original relative
                // order at the end.
                item.SetAsLastSibling();
            }
        }

        private void Start()
        {
            StartCoroutine("Example");
        }

        private string getDifficulty(GameDef.Difficulty index)
        {
            // Difficulty names sit at System text ids 2 + difficulty value.
            return TextManager.getText(TextManager.Category.System, 2 + (int)index);
        }

        /// <summary>
        /// Fills the detail texts for the enemy at index, using the unlock flags computed in setup.
        /// </summary>
        private void onSelected(int index)
        {
            if (!enemyInfo[index].isOpened)
            {
                StageInfo.text = string.Empty;
                MaterialInfo.text = string.Empty;
                return;
            }

            // Bosses and index 40 have no stages, so both texts are cleared for them.
            if (enemyInfo[index].stages != null)
            {
                //出現ステージ
                builder.Clear();
                for (int i = 0; i < enemyInfo[index].stages.Count; i++)
                {
                    // Same filter as the unlock check, so only appearances the player can reach
                    // are listed, one line per "dungeon[difficulty]".
                    if (openFlags[(int)enemyInfo[index].stages[i].Item2] && difficulties[(int)enemyInfo[index].stages[i].Item1])
                    {
                        builder.Append(TextManager.getText(TextManager.Category.DungeonName, 2 + (int)enemyInfo[index].stages[i].Item2)).Append('[').Append(getDifficulty(enemyInfo[index].stages[i].Item1)).Append(']').Append('\n');
                    }
                }
                StageInfo.text = builder.ToString();

                //落とす素材
                builder.Clear();
                if (enemyInfo[index].materials != null)
                {
                    for (int i = 0; i < enemyInfo[index].materials.Length; i++)
                    {
                        // A drop slot is shown only when its difficulty is unlocked.
                        if (difficulties[i])
                        {
                            builder.Append(TextManager.getText(TextManager.Category.Material, 2 + (int)enemyInfo[index].materials[i])).Append('[').Append(getDifficulty((GameDef.Difficulty)i)).Append(']').Append('\n');
                        }
                    }
                    MaterialInfo.text = builder.ToString();
                }
                else
                {
                    MaterialInfo.text = string.Empty;
                }
            }
            else
            {
                StageInfo.text = string.Empty;
                MaterialInfo.text = string.Empty;
            }
        }

        public void gotoBase()
        {
            // Leaves the library by delegating to the system manager.
            Singleton<SystemManager>.Instance.gotoBase();
        }
    }
}
