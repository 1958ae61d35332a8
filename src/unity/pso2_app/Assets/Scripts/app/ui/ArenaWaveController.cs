/*
 * Drives an arena run as a state machine. Setup counts down before a wave; Loop spawns the wave's
 * enemies through pooled DelayEnemyActivator objects and waits until they are gone; Clear waits
 * once more before recording scenario progress. Each Wave lists Work entries spawned in order,
 * gated by a per-Work delay timer and by how many of the wave's targets are already destroyed.
 * Update also publishes the remaining time, which runs down only while a wave is active, because
 * playtime is advanced only in Loop. After the last wave the state stays in Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using app.manager;
using UnityEngine.UI;

namespace app
{
/// <summary>
/// WAVE生成コントローラ
/// </summary>
public class ArenaWaveController : MonoBehaviour {

    /// <summary>
    /// フィルター情報
    /// </summary>
    [SerializeField]
    int FilterIndex = -1;

    /// <summary>
    /// 基礎レベル
    /// </summary>
    [SerializeField]
    int BaseLevel;

    /// <summary>
    /// 経過時間（秒）
    /// </summary>
    [SerializeField]
    float LimitTime = 360f;

    /// <summary>
    /// WAVE情報
    /// </summary>
    [SerializeField]
    List<Wave> Waves;
    
    /// <summary>
    /// ギミック情報
    /// </summary>
    public List<Gimmick> gimmicks { get; } = new List<Gimmick>();

    /// <summary>
    /// WAVE上限
    /// </summary>
    public const int MaxWave = 10;

    [SerializeField]
    AudioClip MainBGM;

    //========================================

    /// <summary>
    /// WAVE番号
    /// </summary>
    int currentWave { get; set; }

    /// <summary>
    /// WORK番号
    /// </summary>
    int currentwork { get; set; }

    /// <summary>
    /// レベル
    /// </summary>
    int level { get; set; }

    /// <summary>
    /// WORKごとの生成経過時間
    /// </summary>
    float generateTimer { get; set; }

    /// <summary>
    /// 次WAVEまでの経過時間
    /// </summary>
    float setupTime { get; set; } = 180f;

    /// <summary>
    /// SE有効タイマー
    /// </summary>
    float seTimer { get; set; }

    /// <summary>
    /// 生成した敵
    /// </summary>
    List<GameObject> generated { get; set; } = new List<GameObject>();

    public Text playTime { get; set; }
    public Text countDown { get; set; }
    ObjectPool objectPool { get; set; }

    /// <summary>
    /// WAVEループ状態
    /// </summary>
    enum Routine
    {
        Setup,
        Loop,
        Clear,
    }

    Routine routine { get; set; }

    void Start()
    {
        objectPool = new ObjectPool(ActivatorPrefab, objectParent);

        //レベル補正
        foreach(var i in gimmicks)
        {
            if(SystemManager.Instance.isManiacMode)
            {
                // Maniac mode raises the level by 55, the same offset setupWave adds to each
                // wave's Level.
                i.customLevel = BaseLevel + 55;
            }
            else
            {
                i.customLevel = BaseLevel;
            }
        }

        //BGM再生
        switch(SystemManager.Instance.setting.difficulty)
        {
            case GameDef.Difficulty.Hard :
                BgmManager.Instance.play((int)BgmManager.Music.Hard, false);
                break;
            case GameDef.Difficulty.VH :
                BgmManager.Instance.play((int)BgmManager.Music.VHard, false);
                break;
            case GameDef.Difficulty.UH :
                BgmManager.Instance.play((int)BgmManager.Music.UHard, false);
                break;
        }
        BgmManager.Instance.play(MainBGM);

        GameManager.Instance.colorIndex = FilterIndex;
    }

    /// <summary>
    /// WAVE敵の数を算出する
    /// </summary>
    int countup()
    {
        int count = 0;
        for(int i = 0; i < generated.Count; i ++)
        {
            // Unity reports destroyed objects as null, so the count is the number of listed
            // targets not yet destroyed.
            if(generated[i] != null)
            {
                count ++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        seTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Game);

        //残り時間
        float restTime = LimitTime - SystemManager.Instance.playtime;
        // restTime is LimitTime minus playtime, for example 360 - 100 = 260; it can go negative
        // and is not clamped here.
        GameManager.Instance.arenaRestTime = restTime;
        if(playTime != null)
        {
            playTime.text = History.getPlayTimeStringFrame(restTime);
        }

        //------------------------------
        // WAVEのループ状態
        //------------------------------
        switch(routine)
        {
            case Routine.Setup: updateSetup(); break;
            case Routine.Loop : updateLoop (); break;
            case Routine.Clear:
            {
                setupTime -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Unscaled);
                // Once setupTime is spent, this sets progress and isCleared on every later frame.
                // The byte cast wraps, so a progress of 255 would be stored as 0.
                if(setupTime <= 0f)
                {
                    SystemManager.Instance.scenario.setProgress(
                        Scenario.ScenarioFlag.Arena,
                        (byte)(SystemManager.Instance.setting.progress + 1));
                    GameManager.Instance.isCleared = true;
                }
                break;
            }
        }
    }

    /// <summary>
    /// ループ前準備
    /// </summary>
    void updateSetup()
    {
        setupTime -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Unscaled);
        // The number shown is the count of whole 60-unit blocks left plus one: 150 shows 3, 59.9
        // shows 1 and exactly 180 shows 4.
        countDown.text = ((int)(setupTime / 60f) + 1).ToString();

        //WAVE開始
        if(setupTime <= 0f)
        {
            // initWave fills generated with every Work's Target before any spawning happens.
            initWave(Waves[currentWave]);
            routine = Routine.Loop;

            countDown.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ループ中
    /// </summary>
    void updateLoop()
    {
        //プレイ時間計測
        SystemManager.Instance.playtime += Time.deltaTime;

        int count = countup();

        //WAVE終了
        if(count == 0)
        {
            Wave wave = Waves[currentWave];
            // A wave ends only when no targets remain and every Work has been spawned; when the
            // targets are gone but Works are left, spawning simply continues.
            if(currentwork >= wave.Works.Count)
            {
                currentwork = 0;
                currentWave ++;
                
                GameManager.Instance.arenaWave = currentWave;

                //クリア
                if(currentWave >= Waves.Count)
                {
                    // Clear reuses setupTime as a 180-unit delay before progress is recorded.
                    this.setupTime = 180f;
                    this.routine = Routine.Clear;
                    GameManager.Instance.isBossDefeated = true;
                    BgmManager.Instance.playFade((int)BgmManager.Music.UHard, 180f);
                    return;
                }

                // Index MaxWave - 1 is the tenth wave, which switches music no matter how many
                // waves are configured.
                if(currentWave == (MaxWave - 1))
                {
                    BgmManager.Instance.play((int)BgmManager.Music.VHard, false);
                }

                //WAVE前の準備へ
                generated.Clear();
                // generated is emptied so that the next initWave starts a fresh list.
                this.routine = Routine.Setup;
                this.setupTime = 180f;
                countDown.gameObject.SetActive(true);

                return;
            }
        }

        //WAVE開始（生成）
        setupWave(Waves[currentWave], count);

        //WORKごとの生成監視タイマー
        if(generateTimer > 0f)
        {
            // The delay counts down on the Enemy time channel, while the setup and clear
            // countdowns use unscaled time.
            generateTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Enemy);
        }
    }

    /// <summary>
    /// WAVE前準備（生成した敵リストクリア）
    /// </summary>
    /// <param name="wave"></param>
    void initWave(Wave wave)
    {
        for(int i = 0; i < wave.Works.Count; i ++)
        {
            // The list holds the Targets themselves, not the spawned activators, so countup tracks
            // those Target objects.
            generated.Add(wave.Works[i].Target);
        }
    }

    /// <summary>
    /// WAVE生成
    /// </summary>
    /// <param name="w"></param>
    /// <param name="count"></param>
    public void setupWave(Wave w, int count)
    {
        //WORKごとのタイマー経過待ち
        if(generateTimer > 0f)
        {
            return;
        }

        //敵生成
        int actCount = generated.Count - count; //生成したカウント数
        // actCount is the number of targets already destroyed; for example, 5 listed with 3 left
        // gives 2. The loop resumes at currentwork and spawns Works in order. It stops at the
        // first Work whose Condition is not met, or as soon as a spawn sets a positive delay, so
        // Works with Timer 0 can spawn several in one frame.
        for(int i = currentwork; i < w.Works.Count; i ++)
        {
            //WORKごとのタイマー経過待ち
            if(generateTimer > 0f)
            {
                return;
            }

            //「条件」を満たすか
            Work work = w.Works[i];
            // Condition -1 means no requirement. With conditions [-1, 2] and actCount 1, the first
            // Work spawns and the second waits until a second target is destroyed.
            bool flag = (work.Condition == -1 || actCount >= work.Condition);

            if(flag)
            {
                //敵を生成する
                DelayEnemyActivator act = objectPool.request<DelayEnemyActivator>(objectParent);
                Enemy ene = work.Target.GetComponent<Enemy>();
                if(SystemManager.Instance.isManiacMode)
                {
                    act.setup(ene, w.Level + 55);
                }
                else
                {
                    act.setup(ene, w.Level);
                }
                act.transform.position = ene.transform.position;

                // The Work's Timer becomes the delay before the next Work may spawn.
                generateTimer = work.Timer;
                currentwork ++;
                if(seTimer <= 0f)
                {
                    // The spawn sound plays at most once per 10 units of game time, however many
                    // Works spawn.
                    seTimer = 10f;
                    SEManager.Instance.RequestSE(3, 12);
                }
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// アクティベーターPrefab
    /// </summary>

    [SerializeField]
    DelayEnemyActivator ActivatorPrefab;

    /// <summary>
    /// Wave以下の親
    /// </summary>
    [SerializeField]
    Transform objectParent;

    //============================================================

    /// <summary>
    /// WAVE情報
    /// </summary>
    [System.Serializable]
    public class Wave
    {
        [SerializeField]
        public List<Work> Works;

        /// <summary>
        /// レベル
        /// </summary>
        [SerializeField]
        public int Level = 1;

        /// <summary>
        /// コメント
        /// </summary>
        [SerializeField]
        public string Comment = string.Empty;
    }

    /// <summary>
    /// 生成情報
    /// </summary>
    [System.Serializable]
    public class Work
    {
        /// <summary>
        /// 敵
        /// </summary>
        [SerializeField]
        public GameObject Target;

        /// <summary>
        /// 生成間隔
        /// </summary>
        [SerializeField]
        public float Timer;

        /// <summary>
        /// [指定値、なし]子敵を生成する条件のカウント数
        /// </summary>
        [SerializeField]
        public int Condition = -1;
    }
}

}//app
