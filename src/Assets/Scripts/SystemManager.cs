/*
 * Keeps the game's process-wide state in one persistent singleton: play mode, stage settings,
 * configuration, save data, suspend data, pets, scenario progress and a clock taken from a time
 * server. Init instantiates the SystemManager prefab after the first scene and keeps it across
 * scene loads. Start and every Update call initialize, which loads the config, main save and
 * suspend files once through three Save helpers and then picks Title, PrivacyPolicy or, on an
 * exception, Error. Gameplay code calls requestSave, saveSuspend and the goto/start methods; a
 * save that cannot run yet is recorded as pending and retried in LateUpdate, which also swaps
 * temporary files into place, stops the app on a write failure and adds playtime. Successful main
 * saves can start a Google Play Games cloud upload at most every ten minutes, and every scene
 * change goes through a Loading scene with the target left in nextSceneName.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.IO;
using GooglePlayGames.BasicApi.SavedGame;
using UniRx.Async;
using MasterTable = app.MasterTable;
using CompleteProject;
using app.manager;

namespace app
{
    /// <summary>
    /// Other code reaches this object through Instance from Singleton; the serialized fields below
    /// are the references set on the SystemManager prefab that Init instantiates.
    /// </summary>
    public class SystemManager : Singleton<SystemManager>
    {
        [SerializeField]
        public ColorResource Color = null;

        /// <summary>
        /// Because this field is named Time, the rest of the class must write UnityEngine.Time to
        /// reach Unity's clock; the bare name Time means this time-server component.
        /// </summary>
        [SerializeField]
        NTP Time = null;

        /// <summary>
        /// Awake subscribes to this component's onInitialiezed event at once, so the prefab must
        /// have it assigned or Awake throws on the null reference.
        /// </summary>
        [SerializeField]
        Purchaser Purchaser = null;

        /// <summary>
        /// Passed to initializeMasterTable in Start to build the static table.
        /// </summary>
        [SerializeField]
        DifficultySettingResource Difficulty = null;

        /// <summary>
        /// Used only by showAdvertisement to play an ad.
        /// </summary>
        [SerializeField]
        GamePlayAdvertisement Adv = null;

        #region インスペクターからのパラメータ編集
        /// <summary>
        /// Inside this class the simple name MasterTable means this field in expressions but the
        /// app.MasterTable alias in type positions; that is why getItemLevels spells
        /// app.MasterTable.DropLevel in its expressions and why new MasterTable(MasterTable,
        /// difficulty) passes this field.
        /// </summary>
        [SerializeField]
        MasterTableResource MasterTable;
        #endregion

        /// <summary>
        /// Only PrivacyPolicy has an explicit value; the rest number on from it in declaration
        /// order, so inserting a member renumbers every member after it.
        /// </summary>
        public enum PlayMode
        {
            PrivacyPolicy = 0,

            Title,

            Game,

            Result,

            GameOver,

			Base,

			Tutorial,

            Ending,

            Opening,

            /// <summary>
            /// Set when initialize catches an exception; while in this mode LateUpdate returns at
            /// once, so no pending saves, file swaps or playtime updates happen.
            /// </summary>
            Error,

            Arena,
            EnemyLibrary
        }

        /// <summary>
        /// Stays PrivacyPolicy until initialize chooses a mode; updateTime waits for it to leave
        /// PrivacyPolicy before the one-time farm catch-up.
        /// </summary>
        public PlayMode playMode
        {
            get;
            set;
        } = PlayMode.PrivacyPolicy;

        /// <summary>
        /// Taken from suspend data by startSuspend and cleared by setupStage and startArena; while
        /// true, showAdvertisement plays no ad, and sendHistory records it as the Continued bit.
        /// </summary>
        public bool isContinued
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Cycles through 0 to 4 in showAdvertisement; an ad plays only when a call finds it at 0.
        /// </summary>
        public int advertisePlayCount { get; set; } = 0;

        public bool showWorldMap { get; set; } = false;

        public bool isReviewDisped { get; set; } = false;

        public float nextPetLevelupTime { get; set; }

        #region コンフィグ関連

        /// <summary>
        /// This and the setters below only change the in-memory configuration and run
        /// changeConfigValue; none writes Config.json, which is written only by saveConfigValue or
        /// requestFirstSave.
        /// </summary>
        public void resetConfig()
		{
			configuration.setDefault();
			changeConfigValue();
        }

        public void setBGMVolume(float volume)
        {
            configuration.bgmVolume = volume;
            changeConfigValue();
        }

        public void setSEVolume(float volume)
        {
            configuration.seVolume = volume;
            changeConfigValue();
        }

        public void setGuardArea(float value)
        {
            configuration.guradArea = value;
            changeConfigValue();
        }

        /// <summary>
        /// Flag.Default is the bit changeConfigValue reads to pick 60 or 30 frames per second, so
        /// this toggle is the frame-rate switch.
        /// </summary>
        public void set60FPS(bool flag)
        {
            if(flag)
            {
                configuration.addFlag(Configuration.Flag.Default);
            }
            else
            {
                configuration.subFlag(Configuration.Flag.Default);
            }

            changeConfigValue();
        }

        /// <summary>
        /// Each boolean setter from here on follows one pattern: true adds the flag bit, false
        /// removes it, then listeners are told.
        /// </summary>
        public void hidePad(bool flag)
        {
            if (flag)
            {
                configuration.addFlag(Configuration.Flag.HidePad);
            }
            else
            {
                configuration.subFlag(Configuration.Flag.HidePad);
            }

            changeConfigValue();
        }

        public void liteMode(bool flag)
        {
            if (flag)
            {
                configuration.addFlag(Configuration.Flag.LiteMode);
            }
            else
            {
                configuration.subFlag(Configuration.Flag.LiteMode);
            }

            changeConfigValue();
        }

        public void cameraShakeOff(bool flag)
        {
            if (flag)
            {
                configuration.addFlag(Configuration.Flag.DisableCameraShake);
            }
            else
            {
                configuration.subFlag(Configuration.Flag.DisableCameraShake);
            }

            changeConfigValue();
        }

        public void hiRes(bool flag)
        {
            if (flag)
            {
                configuration.addFlag(Configuration.Flag.HiRes);
            }
            else
            {
                configuration.subFlag(Configuration.Flag.HiRes);
            }

            changeConfigValue();
        }

        public void autoAttack(bool flag)
        {
            if(flag)
            {
                configuration.addFlag(Configuration.Flag.AutoAttack);
            }
            else
            {
                configuration.subFlag(Configuration.Flag.AutoAttack);
            }

            changeConfigValue();
        }

        /// <summary>
        /// Stored as a plain int; unlike the flag setters it does not touch the AutoAim bit that
        /// loadConfig sets by default.
        /// </summary>
        public void autoAim(int value)
        {
            configuration.autoAim = value;
            changeConfigValue();
        }

        public void guardType(int value)
        {
            configuration.guardType = value;
            changeConfigValue();
        }

        /// <summary>
        /// Receives the current configuration after every setter, after resetConfig, and once
        /// during initialize when the config file has been read.
        /// </summary>
        public Action<Configuration> onConfigurationChanged { get; set; }
        /// <summary>
        /// Raised only by changePadLayout, never by the configuration setters.
        /// </summary>
        public Action onPadLayoutChanged { get; set; }

        /// <summary>
        /// Applies the frame rate before invoking listeners, so a listener sees the new
        /// Application.targetFrameRate; it runs at startup as well as after each change.
        /// </summary>
        public void changeConfigValue()
        {
            if (configuration.isFlag(Configuration.Flag.Default))
            {
                Application.targetFrameRate = 60;
            }
            else
            {
                Application.targetFrameRate = 30;
            }
            onConfigurationChanged?.Invoke(configuration);
        }

        /// <summary>
        /// Lets UI code announce a pad layout change without altering the configuration.
        /// </summary>
        public void changePadLayout()
        {
            onPadLayoutChanged?.Invoke();
        }

        /// <summary>
        /// Writes at once with option 0; a write failure shows up later as configHelper.fatalError,
        /// which LateUpdate turns into a fatal error screen.
        /// </summary>
        public void saveConfigValue()
        {
            configHelper.save(true, configData, 0);
        }
        #endregion

        /// <summary>
        /// Returns true in the tutorial so callers and the LateUpdate retry treat the request as
        /// done. When the helper refuses an immediate write, waitSuspendSave makes LateUpdate call
        /// saveSuspend(true) each frame until it succeeds; a refused non-immediate write is simply
        /// dropped.
        /// </summary>
        public bool saveSuspend(bool isImmediate = false)
        {
            if (playMode == PlayMode.Tutorial)
            {
                Debug.Log("チュートリアルではセーブできません");
                return true;
            }

            bool result = suspendHelper.save(isImmediate, suspend, 0);
            if (!result)
            {
                if (isImmediate)
                {
                    waitSuspendSave = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the pending flag before deleting, so LateUpdate does not write the suspend file
        /// again right after it is removed.
        /// </summary>
        public void deleteSuspendData()
        {
            waitSuspendSave = false;
            suspendHelper.delete();
            Debug.Log("中断データを削除しました");
        }

        /// <summary>
        /// The stage setting as first set up; startBossBattleFromStage replaces setting with the
        /// boss stage but leaves this alone, so retries can return to where the run began.
        /// </summary>
        StageSetting settingOrig { get; set; } = null;

        #region  インゲーム設定情報

        //ゲーム中のステージ、難易度等の設定情報
        public StageSetting setting { get; private set; } = new StageSetting(GameDef.StageName.Tutorial,0,1, Scenario.ScenarioFlag.MainScenario01_Forest,0,0,1);
        /// <summary>
        /// Judged on settingOrig, so after a normal stage leads into its boss a stage retry is
        /// still offered, while a run that started on a boss stage gets none.
        /// </summary>
        public bool isStageRetryEnabled => settingOrig != null && settingOrig.isBossStage == false; 
        /// <summary>
        /// Judged on the current setting, so it becomes true once a stage has moved on to its boss.
        /// </summary>
        public bool isBossRetryEnabled => setting != null && setting.isBossStage == true; 
        //ゲーム中のステージ、難易度等の設定情報
        public void setupStage(StageSetting setting)
        {
            // Both fields now point at the same object. nextProgress is the stored progress plus
            // one, e.g. progress 3 gives 4, which is what stageClear or startBossBattleFromStage
            // writes into the scenario; the byte cast wraps 255 to 0.
            this.setting = setting;
            this.settingOrig = setting;
            this.nextProgress = (byte)(setting.progress + 1);
            this.activeSenario = setting.activeSenario;
            isContinued = false;
        }
        #endregion
        #region ゲームシーン間のデータ引継ぎ用変数
        /// <summary>
        /// Reads and writes userData directly, so the value lives in the save data and is written
        /// by the next save.
        /// </summary>
        public int level
        {
            get
            {
                return userData.level;
            }
            set
            {
                userData.level = value;
            }
        }
        public long exp
        {
            get
            {
                return userData.exp;
            }
            set
            {
                userData.exp = value;
            }
        }

        #endregion

        /// <summary>
        /// Seconds of experience boost left; setExpUP sets it and updateTime counts it down by
        /// frame time, with or without server time.
        /// </summary>
        public float expUPTimer { get; private set; } = 0;

        /// <summary>
        /// Purchasers already get the boost permanently through isExpUP, so the timer is left
        /// alone. Otherwise each call restarts it at 1800 seconds rather than adding to what is
        /// left.
        /// </summary>
        public void setExpUP()
        {
            if(purchased)
            {
                return;
            }
            expUPTimer = 30 * 60;
        }

        public bool isExpUP()
        {
            return purchased || expUPTimer > 0;
        }
        #region 永続化



        /// <summary>
        /// Filled by saveHelper.load during initialize and written by save; a cloud load replaces
        /// its contents through saveHelper.overwrite.
        /// </summary>
        private AppSaveData saveData { get; set; } = new AppSaveData();
        private AppConfig configData { get; set; } = new AppConfig();
        private AppSuspend suspend { get; set; } = new AppSuspend();

        /// <summary>
        /// The three helpers are created in initialize and are null before it first runs, so no
        /// save or load may be called earlier.
        /// </summary>
        Save saveHelper { get; set; }
        Save configHelper { get; set; }
        Save suspendHelper { get; set; }

        /// <summary>
        /// Restored by setupPet from petData.petID; takePet and removePet keep the object and the
        /// stored ID in step.
        /// </summary>
        public PetData.Work pet { get; private set; }

        #endregion



        /// <summary>
        /// Reads through configData, so it holds whatever loadConfig loaded or the defaults it set.
        /// </summary>
        public Configuration configuration
        {
            get
            {
                return configData.config;
            }
        }

        /// <summary>
        /// Static and cleared by resetGame, which makes the next initialize load every file again.
        /// </summary>
        private static bool initialized { get; set; } = false;

        /// <summary>
        /// startSuspend resumes the interrupted run from this when it is not null, otherwise it
        /// goes to the base.
        /// </summary>
        public SuspendData suspendData { get; set; } = null;

        /// <summary>
        /// gameMode 0 is the first run, 1 maniac and 2 a plain second run, as set by
        /// setupSecondRun; maniac therefore also counts as a second run.
        /// </summary>
        public bool isManiacMode => userData.gameMode == 1;
        public bool isSecondRun => userData.gameMode != 0;

        public float playtime { get; set; }


        /// <summary>
        /// Read from PlayerPrefs or obtained from LeaderboardManager.RegisterUser; sent as uniqID
        /// with history and error reports.
        /// </summary>
        public string objectID { get; set; }
        public bool isEmptyID => string.IsNullOrEmpty(objectID);

        public UniTask<string> task { get; set; }

        /// <summary>
        /// Start puts a History object into each of the 20 slots; updateHistoryList hands the array
        /// to GetHistoryList and keeps the count it returns in historyNum.
        /// </summary>
        public History[] historyList { get; private set; } = new History[20];
        public int historyNum { get; private set; } = 0;

        /// <summary>
        /// Drawn fresh by startGame(int), restored from worldSeed when resuming, and passed to the
        /// history list query.
        /// </summary>
        public int gameSeed { get; set; } = 0;

        /// <summary>
        /// Turns true the first time updateTime has server time outside PrivacyPolicy, so the farm
        /// catch-up and its save run only once per session.
        /// </summary>
        public bool initializeFarm { get; set; } = false;
        #region スキルバフ
        public SkillData skillData = new SkillData();
        #endregion

        /// <summary>
        /// Frame time gathered by updateFarm; every full 60 seconds gives each pet one experience
        /// point.
        /// </summary>
        float farmExpAddTimer { get; set; } = 0;

        public Achievement achievement { get; private set; } = new Achievement();

        public CompleteProject.Purchaser purchaser
        {
            get
            {
                return Purchaser;
            }
        }

        /// <summary>
        /// Only logs when the store reports no receipt while the scenario holds Purchased; the
        /// Purchased flag itself is not changed.
        /// </summary>
        void onPurchaseInitialized(bool hasReceipt)
        {
            if(!hasReceipt)
            {
                if(scenario.isScenario(Scenario.ScenarioFlag.Purchased))
                {
                    Debug.LogWarning("内部的には購入状態ですが、ストア上で未購入でした");
                }
            }
        }

        /// <summary>
        /// Taken from the scenario flag rather than from the store, so it follows the save data.
        /// </summary>
        public bool purchased => scenario.isScenario(Scenario.ScenarioFlag.Purchased);

        #region サーバー時間

        /// <summary>
        /// Server time extrapolated each frame; the farm code divides differences by 60 and adds 60
        /// per minute, so it treats the value as seconds.
        /// </summary>
        public long currentTime { get; set; }
        /// <summary>
        /// True once a timestamp has arrived; OnApplicationPause clears it when the app resumes.
        /// </summary>
        bool bGetTime { get; set; }
        /// <summary>
        /// Countdown to the next time request; starting at 0 makes the first request happen on the
        /// first update.
        /// </summary>
        float timer { get; set; }

        /// <summary>
        /// UnityEngine.Time.time at the moment of the last fetch; together with lastGetTime it
        /// anchors getCurrentTime.
        /// </summary>
        float currentSec { get; set; } = 0;
        long lastGetTime { get; set; } = 0;

        /// <summary>
        /// A null result means the request failed; bGetTime stays false and updateTime asks again
        /// after 15 seconds.
        /// </summary>
        void onGetTime(long? time)
        {
            if(time == null)
            {
                return;
            }

            currentTime = time.Value;
            bGetTime = true;
            currentSec = UnityEngine.Time.time;
            lastGetTime = currentTime;
        }

        /// <summary>
        /// Unity calls this with false when the app resumes; dropping the fetched time and zeroing
        /// the timer makes the next Update request a fresh timestamp.
        /// </summary>
        void OnApplicationPause(bool flag)
        {
            if(!flag)
            {
                bGetTime = false;
                timer = 0;
            }
        }

        /// <summary>
        /// Adds the whole seconds of game time since the fetch to the fetched value; e.g. fetched
        /// 1000 at Time.time 10.0, read at 75.5 gives 1000 + 65 = 1065. Time.time follows
        /// Time.timeScale, so the estimate moves slower while time is scaled down.
        /// </summary>
        long getCurrentTime()
        {
            return (long)(UnityEngine.Time.time - currentSec) + lastGetTime;
        }

        /// <summary>
        /// Catch-up for time spent away: each pet with a nonzero stamp gets one point per whole 60
        /// seconds, e.g. lastTime 1000 and current 1250 give 250 / 60 = 4 points, and the stamp
        /// jumps to current so the 10 left over are not counted. Pets whose stamp is 0 are skipped.
        /// </summary>
        void calcurateFarmExp()
        {
            long current = currentTime;
            foreach (var pet in petData.works)
            {
                if (pet.lastTime != 0)
                {
                    var sec = (current - pet.lastTime) / 60;
                    pet.addExp((int)sec);
                    pet.lastTime = current;
                }
            }
        }

        /// <summary>
        /// Subtracting 60 instead of zeroing keeps the overshoot, e.g. 60.3 becomes 0.3. Each
        /// minute every pet gets a point; with server time its stamp becomes current time,
        /// otherwise only nonzero stamps move on 60, so the later catch-up does not count this
        /// minute again.
        /// </summary>
        void updateFarm()
        {
            farmExpAddTimer += UnityEngine.Time.deltaTime;
            if (farmExpAddTimer >= 60)
            {
                farmExpAddTimer -= 60;
                foreach (var pet in petData.works)
                {
                    pet.addExp(1);
                    if( bGetTime )
                    {
                        pet.lastTime = currentTime;
                    }
                    else
                    {
                        if(pet.lastTime != 0)
                        {
                            //未接続状態ではサーバータイムではなく、ローカルの時間を更新していく
                            pet.lastTime += 60;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Until a timestamp arrives this asks the time server every 15 seconds; afterwards it
        /// extrapolates currentTime each frame. The first frame with time outside PrivacyPolicy
        /// runs the farm catch-up and asks for an immediate save, which requestSave drops if that
        /// frame is in the tutorial.
        /// </summary>
        void updateTime()
        {
            //タイムサーバーから現在時刻を取得する
            //失敗したらもう一度処理する
            if (bGetTime == false)
            {
                timer -= UnityEngine.Time.deltaTime;
                if(timer <= 0)
                {
                    Time.GetTimestamp(onGetTime);
                    timer = 15;
                }
            }
            else
            {
                currentTime = getCurrentTime();
                if( initializeFarm == false && playMode != PlayMode.PrivacyPolicy )
                {
                    initializeFarm = true;
                    calcurateFarmExp();
                    requestSave(true, AppSaveData.SaveOption.Normal);
                }
            }
            
            if( expUPTimer > 0)
            {
                expUPTimer -= UnityEngine.Time.deltaTime;
            }
        }
		#endregion

        /// <summary>
        /// Replaces the achievement object rather than clearing it, so any reference held elsewhere
        /// still sees the old values.
        /// </summary>
        public void resetAchievement()
        {
            achievement = new Achievement();
        }

        /// <summary>
        /// AfterSceneLoad runs this once after the first scene loads; the instantiated
        /// SystemManager is kept across scene changes, while the NCMBSettings copy is renamed to
        /// drop the (Clone) suffix Instantiate adds and is not marked to survive scene loads here.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Init()
        {
            DontDestroyOnLoad(Instantiate(Resources.Load("SystemManager") as GameObject));
            var ncmb = Instantiate(Resources.Load("NCMBSettings") as GameObject);
            ncmb.name = "NCMBSettings";
        }

        /// <summary>
        /// Saved games must be enabled in this configuration for openSavedGame to work, and
        /// Activate makes PlayGamesPlatform the Social.Active that openSavedGame casts to; it runs
        /// in Awake, before setupAndroid is called from initialize.
        /// </summary>
        void awakeAndroid()
        {
            // プラットフォームを有効にする
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
        }

        //Leaderboardへのスコアレポート
        public void registerArenaScore(int score, Action<bool> result)
        {
            // Returns without invoking result when the player is not signed in, so a caller
            // waiting on the callback hears nothing.
            if (!Social.localUser.authenticated)
            {
                return;
            }

            // The two board IDs are literal strings passed unchanged to ReportScore.
            var scoreBoardID = isManiacMode == true ? "LEADERBOARD_ID_MANIAC" : "LEADERBOARD_ID_NORMAL";

            Social.ReportScore(score, scoreBoardID, (bool success) =>
            {
                result?.Invoke(success);
            });
        }

        public void showLeaderboard()
        {
            Social.ShowLeaderboardUI();
        }

        //GameCenter(社内名 GPG)へのログイン
        //同時にクラウドへのセーブ完了
        //ローカルセーブに成功しており、なおかつ十分なプレイ時間を感知していれば
        //クラウドファイルとして１つ保存する
        public void setupAndroid()
        {
            //すでにログイン済みならなにもしない
            if (Social.localUser.authenticated)
            {
                return;
            }

            // Called from initialize after loading; on success it uploads only if the local load
            // fully succeeded, so a session that started from recovered or no data never pushes to
            // the cloud here.
            Social.localUser.Authenticate((bool success) =>
            {
                 if (success)
                 {
                    Debug.Log("GameCenterへのサインインに成功しました");
                    if (isDataLoadSucceeded)
                    {
                        openSavedGame(save: true);
                    }
                    return;
                 }
                 else
                 {
                    Debug.LogWarning("GameCenterへのサインインに失敗しました");
                 }
            });
        }

        public bool isAuthed
        {
            get
            {
                return Social.Active.localUser.authenticated;
            }
        }

        #region 非同期的手続きのためのメソッド
        /// <summary>
        /// The same cloud slot name is used for both reading and writing.
        /// </summary>
        const string saveFileName = "System";

        /// <summary>
        /// save true opens the slot for upload through onSavedGameOpened, false for download
        /// through onSavedGameOpenedWithLoad; both read cache or network and keep the
        /// longer-playtime version on conflict. When not signed in it returns without calling
        /// onCloudSaveFinished.
        /// </summary>
        public void openSavedGame(bool save)
        {
            Debug.Log("クラウドへのセーブを開始します");
            if (isAuthed == false)
            {
                Debug.Log( "Not Authed");
                return;
            }

            Debug.Log("Opening savedGame in the cloud");

            if (save)
            {
                (Social.Active as PlayGamesPlatform).SavedGame.OpenWithAutomaticConflictResolution(
                    saveFileName,
                    DataSource.ReadCacheOrNetwork,
                    ConflictResolutionStrategy.UseLongestPlaytime,
                    onSavedGameOpened);
            }
            else
            {
                (Social.Active as PlayGamesPlatform).SavedGame.OpenWithAutomaticConflictResolution(
                    saveFileName,
                    DataSource.ReadCacheOrNetwork,
                    ConflictResolutionStrategy.UseLongestPlaytime,
                    onSavedGameOpenedWithLoad);
            }
        }

        /// <summary>
        /// Uploads only when the cloud copy has less playtime than the local scenario, e.g. cloud
        /// 2h and local 3h upload with 3h, while cloud 3h and local 2h cancel. The bytes sent are
        /// those the helper exposes as bufferI.
        /// </summary>
        public void onSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                if (scenario != null)
                {
                    if (game.TotalTimePlayed < scenario.timeSpan)
                    {
                        Debug.Log("クラウドへの書き込みを開始します\n" + game.TotalTimePlayed + "|" + scenario.timeSpan);
                        saveGame(game, saveHelper.bufferI, scenario.timeSpan);
                        return;
                    }
                    else
                    {
                        Debug.Log("プレイ時間が不足しているため書き込みをキャンセルします\n" + game.TotalTimePlayed + "|" + scenario.timeSpan);
                    }
                }

            }
            else
            {
                Debug.LogWarning("クラウドファイルの読み込みに失敗しました");
            }
        }
        /// <summary>
        /// Reports the cloud download: true after the data has been read into saveData, false when
        /// opening or reading failed.
        /// </summary>
        public Action<bool> onCloudSaveFinished { get; set; } = null;

        /// <summary>
        /// A cloud file with under 300 seconds of playtime counts as a failure and reports false;
        /// with a null scenario it returns without calling back at all.
        /// </summary>
        public void onSavedGameOpenedWithLoad(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                if (game.TotalTimePlayed.TotalSeconds >= 300)
                {
                    if (scenario != null)
                    {
                        loadGameData(game);
                    }
                    return;
                }
            }
            Debug.LogWarning("クラウドファイルの読み込みに失敗しました");
            onCloudSaveFinished?.Invoke(false);
        }

        void loadGameData(ISavedGameMetadata game)
        {
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, OnSavedGameDataRead);
        }
        #endregion
        public void restartGame()
        {

        }

        /// <summary>
        /// Deletes the suspend file and clears initialized so files are loaded again; isResetting
        /// makes initialize wait until the Title scene is active, since the Loading scene runs
        /// first.
        /// </summary>
        public void resetGame()
        {
            suspendHelper.delete();
            initialized = false;
            playMode = PlayMode.Title;
            isResetting = true;
            loadScene("Title");
        }

        bool isResetting { get; set; } = false;

        /// <summary>
        /// overwrite fills saveData from the downloaded bytes before the callback reports true.
        /// </summary>
        public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                Debug.Log("クラウド上のデータ読み込みに成功しました");
                saveHelper.overwrite(data, saveData);
                onCloudSaveFinished?.Invoke(true);
            }
            else
            {
                Debug.Log("クラウド上のデータ読み込みに失敗しました");
                onCloudSaveFinished?.Invoke(false);
            }
        }

        /// <summary>
        /// The played time written into the metadata is the local scenario playtime, which later
        /// upload checks and the longest-playtime conflict rule compare against.
        /// </summary>
        void saveGame(ISavedGameMetadata game, byte[] savedData, TimeSpan playTime)
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedPlayedTime(playTime)
                .WithUpdatedDescription("Saved game at " + DateTime.Now)
                .Build();

            savedGameClient.CommitUpdate(game, update, savedData, onSavedGameWritten);

        }

        public void onSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if (status == SavedGameRequestStatus.Success)
            {
                Debug.Log("クラウドでのデータ書き込みに成功しました");
            }
            else
            {
                Debug.Log("クラウドでのデータ書き込みに失敗しました");
            }
        }

        /// <summary>
        /// Appends to errorMessage, so every error of the session builds up in one report.
        /// </summary>
        void writeError(string str)
        {
            errorMessage += str + "\n";
            Debug.LogWarning(str);
        }

        public string errorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Set only when the main save loads on the first try; after recovery it stays false and no
        /// automatic cloud upload happens that session.
        /// </summary>
        bool isDataLoadSucceeded { get; set; } = false;

        /// <summary>
        /// Runs every frame from Update but does its work only while initialized is false. Config
        /// comes first so frame rate and language are in place before the game data loads.
        /// </summary>
        void initialize()
        {
            if(isResetting)
            {
                if(SceneManager.GetActiveScene().name != "Title")
                {
                    return;
                }

                isResetting = false;
            }

            if (initialized == false)
            {
                // Buffer sizes are 64 KB for game data, 1 KB for config and 2 KB for suspend data;
                // the last argument is true only for the suspend helper.
                saveHelper = new Save(Application.persistentDataPath + "/System.json", 64 * 1024, false);
                configHelper = new Save(Application.persistentDataPath + "/Config.json", 1024, false);
                suspendHelper = new Save(Application.persistentDataPath + "/Suspend.json", 2048, true);
                try
                {
                    loadConfig();
                    changeConfigValue();
                    bool bLoad = false;
                    // A load that throws is treated as a damaged file: recovery from the temporary
                    // file, then a second load. A throw from that second load reaches the outer
                    // catch and ends in Error mode.
                    try
                    {
                        bLoad = saveHelper.load(saveData);
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("ファイルが破損しているので、一時ファイルからの復旧を試みます.\n" + e);
                        if (saveHelper.recovery())
                        {
                            bLoad = saveHelper.load(saveData);
                        }
                    }

                    // On a load that returns false, recovery is tried; if recovery succeeds but
                    // loading still fails, playMode keeps its value, which at startup is
                    // PrivacyPolicy. Suspend data is loaded only on the first-try path.
                    if (bLoad)
                    {
                        loadSuspend();
                        initializeTitle();
                        isDataLoadSucceeded = true;
                    }
                    else
                    {
                        Debug.Log("ゲームデータを読み込めませんでした,一時ファイルから復旧を試みます");
                        if (saveHelper.recovery())
                        {
                            if (saveHelper.load(saveData))
                            {
                                Debug.Log("ゲームデータが破損していたため一時ファイルを読み込みました");
                                initializeTitle();
                            }
                        }
                        else
                        {
                            playMode = PlayMode.PrivacyPolicy;
                            updateObjectID();
                        }

                    }
                }
                catch (System.Exception e)
                {
                    //致命的なエラーが発生したのでゲームを進行不能にする
                    objectID = PlayerPrefs.GetString(LeaderboardManager.UserData.OBJECT_ID);
                    // objectID is read straight from PlayerPrefs because updateObjectID may not
                    // have run yet; the report is sent without waiting for it.
                    writeError("初期化中に致命的なエラーが発生しました。データ保護のためアプリケーションを終了します\n" + e);
                    LeaderboardManager.SendError(new Error() { log = errorMessage, uniqID = objectID, }).Forget();
                    playMode = PlayMode.Error;
                }

                // initialized is set even after an error, so initialize never retries; sign-in and
                // pet setup run on every path, Error included.
                initialized = true;
                setupAndroid();
                setupPet();
            }
        }

        #region MonoMethod

        /// <summary>
        /// TextManager is set up before anything can show text, and awakeAndroid must run here so
        /// the platform is active before initialize calls setupAndroid.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            TextManager.initialize();
            var purchaser = Purchaser;
            purchaser.onInitialiezed += onPurchaseInitialized;
            awakeAndroid();
        }

        /// <summary>
        /// Turning off the Unity logger here silences every Debug call in this class from now on.
        /// The master table is built and the history slots filled before the first initialize.
        /// </summary>
        void Start()
        {
            Debug.unityLogger.logEnabled = false;
            AppInput.setup();
            if (Instance.setting != null)
            {
                Instance.initializeMasterTable(Difficulty);
            }

            for (int i = 0; i < historyList.Length; i++)
            {
                historyList[i] = new History();
            }

            initialize();
        }

        /// <summary>
        /// Deactivating the object stops Update and LateUpdate of this component, so no more saves
        /// are tried and the fatal check does not fire again.
        /// </summary>
        public void fatalErrorOccurred()
        {
            SceneManager.LoadScene("FatalError");
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// A suspend file that fails to parse is deleted rather than blocking startup; a false
        /// result from load is silent.
        /// </summary>
        void loadSuspend()
        {
            try
            {
                if (suspendHelper.load(suspend))
                {
                    Debug.Log("中断データの読み込みに成功しました");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("読み込み中にエラーが発生しました中断データを削除します\n" + e);
                try
                {
                    suspendHelper.delete();
                    Debug.LogWarning("中断データを削除しました");
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning("何らかの理由で中断データが削除できませんでした\n" + ex);
                }
            }
        }

        /// <summary>
        /// A missing file leaves defaults in memory only: guard type 1, the 60 fps and AutoAim
        /// flags, language 0, and LiteMode on Android API level 23 or lower. Nothing is written
        /// here; requestFirstSave or saveConfigValue saves it. If reading throws, the file is
        /// deleted and any defaults already set stay.
        /// </summary>
        void loadConfig()
        {
            try
            {
                if (configHelper.load(configData))
                {
                    Debug.Log("設定ファイルを読み込みました");
                    TextManager.language = (TextManager.Language)configData.config.language;
                }
                else
                {
                    Debug.Log("設定ファイルが存在しませんでした、新規に作成します");
                    configuration.guardType = 1;
                    configuration.addFlag(Configuration.Flag.Default);
                    configuration.addFlag(Configuration.Flag.AutoAim);
                    if (Application.systemLanguage == SystemLanguage.Japanese)
                    {
                        configuration.language = 0;
                    }
                    else
                    {
                        configuration.language = 0;
                    }

                    var version = new AndroidJavaClass("android.os.Build$VERSION");
                    int ver = version.GetStatic<int>("SDK_INT");
                    if(ver <= 23)//Android 6.0以下はデフォルトでライトモード
                    {
                        configuration.addFlag(Configuration.Flag.LiteMode);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("読み込み中にエラーが発生しました設定データを削除します\n" + e);
                try
                {
                    configHelper.delete();
                    Debug.LogWarning("設定データを削除しました");
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning("何らかの理由で設定データが削除できませんでした\n" + ex);
                }
            }
        }

        //Storageからコンフィグ、スクリプトの取得が終わった（取得ファイルがなかった場合も含む）のでタイトルを開始する
        void initializeTitle()
        {
            // Reached only when the main save loaded; it fetches or registers the object ID and
            // takes the player name saved by changeName.
            playMode = PlayMode.Title;
            updateObjectID();
            userName = PlayerPrefs.GetString(LeaderboardManager.UserData.NAME);
        }
        #endregion

        /// <summary>
        /// Config is written first, the inventory reloaded before the main save, and skills applied
        /// after it.
        /// </summary>
        public void requestFirstSave()
        {
            configHelper.save(true, configData, 0);
            firstSave();
            applySkill();
        }
      
        /// <summary>
        /// An empty stored ID starts registration; objectID stays empty until the server answers.
        /// </summary>
        void updateObjectID()
        {
            objectID = PlayerPrefs.GetString(LeaderboardManager.UserData.OBJECT_ID);

            if(string.IsNullOrEmpty(objectID))
            {
                registerObjectID();
            }
        }

        async void registerObjectID()
        {
            string id = await LeaderboardManager.RegisterUser();
            objectID = id;
        }

        /// <summary>
        /// initialize runs first so the helpers exist before time and farm updates. cloudSaveTimer
        /// is counted down here and read by save.
        /// </summary>
        void Update()
        {
            initialize();
            updateTime();
            updateFarm();

            if(cloudSaveTimer > 0)
            {
                cloudSaveTimer -= UnityEngine.Time.deltaTime;
            }

        }

        /// <summary>
        /// Runs after every Update in the frame, so saves requested during the frame are retried
        /// here in order: pending main save, pending suspend save, fatal checks, file swaps, then
        /// playtime.
        /// </summary>
        void LateUpdate()
        {
            if(playMode == PlayMode.Error)
            {
                return;
            }

            //1フレームで、ロードとセーブ両方がリクエストされる可能性はないので、ロードが終わった直後にセーブをしようとすると失敗する
            
            if (saveType != SaveRequestType.None)
            {
                // The accumulated option bits go with the retry and are cleared only once it
                // succeeds.
                if (save(saveType == SaveRequestType.Sync, option))
                {
                    saveType = SaveRequestType.None;
                    option = 0;
                    Debug.Log("セーブ待ち状態が終了しました");
                }
                else
                {
                    Debug.Log("セーブ完了を待っています");
                }
            }

            if (waitSuspendSave)
            {
                if(saveSuspend(true) == true)
                {
                    waitSuspendSave = false;
                }
            }

            // Failed writes of game data or config stop the app; a failed suspend write only
            // deletes the suspend file.
            if (saveHelper.fatalError)
            {
                writeError("ゲームデータへの書き込みに失敗しました。\nデータ保護のためアプリケーションを終了します。\nストレージの残量等をご確認ください。.\n" + saveHelper.errorLog);
                fatalErrorOccurred();
            }

            if (configHelper.fatalError)
            {
                writeError("設定ファイルへの書き込みに失敗しました。\nデータ保護のためアプリケーションを終了します。\nストレージの残量等をご確認ください。\n" + configHelper.errorLog);
                fatalErrorOccurred();
            }

            if( suspendHelper.fatalError)
            {
                suspendHelper.delete();
            }

            //テンポラリファイルを正規ファイルに移動させる
            saveHelper.swap();
            configHelper.swap();
            suspendHelper.swap();

            // Playtime is added once per LateUpdate, except in Error mode.
            if(scenario != null)
            {
                //プレイ時間を標準時間を足しこむ
                scenario.addPlaytime();
            }
        }

        #region セーブ
        /// <summary>
        /// Calls save directly, so unlike requestSave it also writes during the tutorial.
        /// </summary>
        void firstSave()
        {
            Singleton<InventoryManager>.Instance.reloadInventory();
            save(true, AppSaveData.SaveOption.Normal);
        }

        /// <summary>
        /// In the tutorial the request is dropped silently, with no result for the caller.
        /// </summary>
        public void requestSave(bool isImmediate = false, AppSaveData.SaveOption option = AppSaveData.SaveOption.Normal)
        {
            if(playMode == PlayMode.Tutorial)
            {
                Debug.Log("チュートリアルではセーブできません");
                return;
            }
            save(isImmediate, option);
        }

        /// <summary>
        /// The result of load is ignored, and an exception from it reaches the caller.
        /// </summary>
        public void requestLoad()
        {
            saveHelper.load(saveData);
        }


        /// <summary>
        /// Pending-save state read by LateUpdate; Sync wins over Async and a later Async request
        /// never lowers it.
        /// </summary>
        SaveRequestType saveType { get; set; } = SaveRequestType.None;
        bool waitSuspendSave { get; set; } = false;

        /// <summary>
        /// Options of all deferred requests are OR-ed here and sent together with the retry.
        /// </summary>
        AppSaveData.SaveOption option { get; set; }
        enum SaveRequestType
        {
            None,
            Async,
            Sync,
        }

        /// <summary>
        /// A refused write is queued: immediate requests mark Sync, others mark Async unless Sync
        /// is already set, e.g. immediate then normal stays Sync. After a successful write, once
        /// cloudSaveTimer has run out and no fatal error occurred, the timer restarts at 600
        /// seconds and an upload starts if the local load succeeded; the timer restarts even when
        /// no upload follows.
        /// </summary>
        bool save(bool immediate, AppSaveData.SaveOption saveOption = AppSaveData.SaveOption.Normal)
        {
            if (saveHelper.save(immediate, saveData, (int)saveOption) == false)
            {
                if (immediate)
                {
                    Debug.Log("非同期セーブ中に同期セーブがリクエストされました、非同期セーブの完了を待ちます");
                    saveType = SaveRequestType.Sync;
                    option |= saveOption;
                }
                else
                {
                    if (saveType != SaveRequestType.Sync)
                    {
                        saveType = SaveRequestType.Async;
                    }
                    option |= saveOption;
                }
                return false;
            }

            if (cloudSaveTimer <= 0)
            {
                if(saveHelper.fatalError == false)
                {
                    //10分に１回クラウドセーブ
                    cloudSaveTimer = 10.0f * 60;
                    if (isDataLoadSucceeded)
                    {
                        openSavedGame(save: true);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Starts at 600 seconds, so the first save-triggered upload comes at least ten minutes
        /// after launch.
        /// </summary>
        public float cloudSaveTimer { get; set; } = 10.0f * 60;

        #region シーン遷移
        public string nextSceneName { get; private set; }

        /// <summary>
        /// Every scene change goes through the Loading scene; the real target waits in
        /// nextSceneName.
        /// </summary>
        void loadScene(string name)
        {
            nextSceneName = name;
            SceneManager.LoadScene("Loading");
        }

        public void gotoBase()
        {
            playMode = PlayMode.Base;
            loadScene("Base");
        }
        public void gotoEnemyLibrary()
        {
            playMode = PlayMode.EnemyLibrary;
            loadScene("EnemyLibrary");
        }

        /// <summary>
        /// The farm shares PlayMode.Base with the base scene.
        /// </summary>
        public void gotoFarm()
        {
            playMode = PlayMode.Base;
            loadScene("Farm");
        }

        public bool hasSuspendData()
        {
            return suspendData != null;
        }

        /// <summary>
        /// Boss stages resume in the scene named after the stage enum value, normal stages in
        /// MainScene; without suspend data it goes to the base.
        /// </summary>
        public void startSuspend()
        {
            if(suspendData != null)
            {
                var nextScene = suspendData.setting.stageName.ToString();
                Instance.isContinued = suspendData.isContinued;
                if (suspendData.setting.isBossStage)
                {
                    startBossBattleFromSuspend(nextScene);
                }
                else
                {
                    startGameFromSuspend();
                }
            }
            else
            {
                gotoBase();
            }
        }

        /// <summary>
        /// Deletes suspend data first, so starting fresh discards any interrupted run.
        /// </summary>
        public void startGame()
        {
            Instance.deleteSuspendData();
            gotoBase();
        }

        public void gotoTitle()
        {
            playMode = PlayMode.Title;
            loadScene("Title");
        }

        public void gotoEnding()
        {
            playMode = PlayMode.Ending;
            loadScene("Ending");
        }

        public void gotoOpening()
        {
            playMode = PlayMode.Opening;
            loadScene("Opening");
        }

        public void gotoTutorial()
        {
            playMode = PlayMode.Tutorial;
            loadScene("Tutorial");
        }
        #endregion

        //ドロップするレベルと難度
        public (int,MasterTable.DropLevel) getItemLevels()
        {
            // The first matching test wins, checked from furthest progress down; e.g. Volcano
            // progress 5 without Castle progress 1 gives level 40 and MaterialA. Ruin and Swamp
            // keep the default AllWeapon, and no match gives level 0 with AllWeapon.
            int itemDropLevel = 0;
            MasterTable.DropLevel dropLv = app.MasterTable.DropLevel.AllWeapon;

            if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 8))
            {
                itemDropLevel = 80;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 7))
            {
                itemDropLevel = 75;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 6))
            {
                itemDropLevel = 70;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario06_Castle, 4))
            {
                itemDropLevel = 65;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if (scenario.isLastDungeonAppeared() || scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 3))
            {
                itemDropLevel = 60;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario05_Volcano, 9) || scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 2))
            {
                itemDropLevel = 55;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainSenarioEnd, 0))
            {
                itemDropLevel = 50;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario06_Castle, 1))
            {
                itemDropLevel = 45;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario05_Volcano, 5))
            {
                itemDropLevel = 40;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario05_Volcano, 4))
            {
                itemDropLevel = 35;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario06_Castle, 0))
            {
                itemDropLevel = 30;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario05_Volcano, 0))
            {
                itemDropLevel = 25;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario04_Sea, 0))
            {
                itemDropLevel = 20;
                dropLv = app.MasterTable.DropLevel.MaterialA;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario03_Ruin, 0))
            {
                itemDropLevel = 15;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario02_Swamp, 0))
            {
                itemDropLevel = 10;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario01_Forest, 0))
            {
                itemDropLevel = 5;
                dropLv = app.MasterTable.DropLevel.WepB;
            }
            else if (scenario.isProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 0))
            {
                itemDropLevel = 1;
                dropLv = app.MasterTable.DropLevel.WepA;
            }

            // Maniac is tested first because it also counts as a second run; it adds 55 to the
            // level, e.g. 40 becomes 95, while a plain second run only changes the drop type.
            if(isManiacMode)
            {
                itemDropLevel += 55;
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }
            else if(isSecondRun)
            {
                dropLv = app.MasterTable.DropLevel.MaterialB;
            }

            return (itemDropLevel, dropLv);
        }

        public void applySkill()
        {
            skillData.applySkillPower();
        }

        void startgameCore()
        {
            playMode = PlayMode.Game;
            loadScene("MainScene");
        }

        /// <summary>
        /// The setter stores the raw level; in maniac mode the getter adds 55 unless the stage
        /// difficulty is already Maniac, e.g. raw 10 reads as 65. Retries pass _bossLevelRaw back
        /// so the 55 is never added twice.
        /// </summary>
        public int bossLevel
        {
            get
            {
                if(isManiacMode)
                {
                    if(setting.difficulty != GameDef.Difficulty.Maniac)
                    {
                        return _bossLevelRaw + 55;
                    }
                }
                return _bossLevelRaw;
            }
            set
            {
                _bossLevelRaw = value;
            }
        }
        int _bossLevelRaw = 1;
        /// <summary>
        /// Set by startGame, startBossBattleFromBase and startArena, but not by the resume paths or
        /// startBossBattleFromStage.
        /// </summary>
        public bool reqInitialize { get; set; } = false;

        /// <summary>
        /// A new seed and zero playtime mark this as a fresh run, unlike startGameFromSuspend.
        /// </summary>
        public void startGame(int bossLevel)
        {
            reqInitialize = true;
            gameSeed = AppRandom.freeRandom.Next();
            Debug.Log("Seed >> " + gameSeed);

            this.bossLevel = bossLevel;
            Instance.playtime = 0;
            startgameCore();
        }

        /// <summary>
        /// Reuses the saved worldSeed instead of drawing a new one, and leaves playtime and
        /// reqInitialize untouched.
        /// </summary>
        void startGameFromSuspend()
        {
            this.setting = this.suspendData.setting;
            this.settingOrig = this.setting;
            gameSeed = suspendData.worldSeed;
            Debug.Log("Seed >> " + gameSeed);
            bossLevel = this.suspendData.setting.bossLevel;
            this.nextProgress = (byte)(setting.progress + 1);
            this.activeSenario = setting.activeSenario;

            startgameCore();
        }

        public Scenario.ScenarioFlag activeSenario { get; private set; } = Scenario.ScenarioFlag.MainScenario00_Cave;

        public byte nextProgress { get; private set; } = 1;

        /// <summary>
        /// Writes the current progress and then increments it; e.g. nextProgress 3 is stored and
        /// becomes 4, while the new setting's progress goes from 2 to 3. The boss stage is the enum
        /// value right after the current stage, settingOrig still points at the stage, and both
        /// saves run so an interruption resumes at the boss.
        /// </summary>
        public void startBossBattleFromStage()
        {
            scenario.setProgress(activeSenario, nextProgress++);
            playMode = PlayMode.Game;
            var stage = (GameDef.StageName)((int)setting.stageName + 1);
            setting = new StageSetting(stage, setting.stageVariation, setting.bossLevel, setting.activeSenario, (byte)(setting.progress + 1), setting.difficulty, setting.recommendedLevel);
            Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            Instance.saveSuspend(true);

            loadScene(stage.ToString());

        }

        /// <summary>
        /// Resets the floor counter and playtime; setting is left as is, so the caller sets up the
        /// stage first.
        /// </summary>
        public void startBossBattleFromBase(string sceneName, int bossLevel)
        {
            this.bossLevel = bossLevel;
            reqInitialize = true;
            GameManager.floor = 0;
            playMode = PlayMode.Game;
            Instance.playtime = 0;
            loadScene(sceneName);
        }

        public void startBossBattleFromSuspend(string name)
        {
            this.setting = this.suspendData.setting;
            this.settingOrig = this.setting;
            playMode = PlayMode.Game;
            nextProgress = (byte)(setting.progress + 1);
            activeSenario = setting.activeSenario;
            bossLevel = this.suspendData.setting.bossLevel;
            loadScene(name);
        }

        public void retryArena()
        {
            retryArenaCore();
        }

        void retryArenaCore()
        {
            startArena(setting);
        }

        public void retryNormal()
        {
            retryCore();
        }

        /// <summary>
        /// setupStage(settingOrig) returns to the stage the run began on, even if setting now holds
        /// its boss stage.
        /// </summary>
        void retryCore()
        {
            Singleton<GameManager>.Instance.resetPlayerParameter();
            setupStage(settingOrig);
            startGame(_bossLevelRaw);
        }

        public void retryBossBattle()
        {
            retryBossBattleCore();
        }

        /// <summary>
        /// setupStage overwrites settingOrig, so it is kept and put back to preserve the
        /// normal-stage retry target.
        /// </summary>
        void retryBossBattleCore()
        {
            Singleton<GameManager>.Instance.resetPlayerParameter();
            var settingOrig = this.settingOrig;
            this.setupStage(setting);
            this.settingOrig = settingOrig;
            startBossBattleFromBase(setting.stageName.ToString(), _bossLevelRaw);
        }

        /// <summary>
        /// Progress is written, then saved, then the suspend data is deleted, so a crash in between
        /// never leaves a suspend file for a cleared stage.
        /// </summary>
        public void stageClear()
        {

            scenario.setProgress(activeSenario, nextProgress);
            //クリア記録
            Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            //中断データ削除
            Instance.deleteSuspendData();
        }

        /// <summary>
        /// Without continue or purchase the count runs 0 (ad plays, becomes 1), then 2, 3, 4, then
        /// 5 resets to 0, so one call in five plays an ad. In the other branch a 0 becomes 1, so no
        /// ad plays on the first normal call after it. The callback goes to Adv when an ad plays
        /// and is invoked at once otherwise.
        /// </summary>
        void showAdvertisement(Action advertisementFinishedEvent)
        {
            if (isContinued == false && Instance.scenario.isScenario(Scenario.ScenarioFlag.Purchased) == false)
            {
                //最初のアドバイスは必ず再生する
                if (advertisePlayCount == 0)
                {
                    Adv.doAdvertise(advertisementFinishedEvent);
                    advertisePlayCount++;
                }
                else
                {
                    advertisePlayCount++;
                    
                    //５で４連戦以上し最初にもどる
                    if (advertisePlayCount >= 5)
                    {
                        advertisePlayCount = 0;
                    }
                    advertisementFinishedEvent?.Invoke();
                }
            }
            else
            {
                //コンティニュー時はリトライ毎に広告を表示しない
                if( advertisePlayCount == 0 )
                {
                    advertisePlayCount = 1;
                }
                advertisementFinishedEvent?.Invoke();
            }

        }

        /// <summary>
        /// Writes the stored progress without advancing nextProgress, then adds the scenario flag
        /// and saves.
        /// </summary>
        public void addScenarioProgress(Scenario.ScenarioFlag sce)
        {
            scenario.setProgress(activeSenario, nextProgress);  //次のステージからはチュートリアルが表示されなくなる
            scenario.addSenario(sce);

            //クリア記録
            Instance.requestSave(true, AppSaveData.SaveOption.Normal);
        }
        #endregion

        /// <summary>
        /// Unlike setupStage this keeps settingOrig, activeSenario and nextProgress unchanged.
        /// </summary>
        public void startArena(StageSetting setting)
        {
            reqInitialize = true;
            GameManager.floor = 0;
            playMode = PlayMode.Arena;
            this.setting = setting;
            isContinued = false;
            loadScene("Arena");
        }

        #region ランキング
        /// <summary>
        /// The context menu lets this run from the inspector; historyNum stays 0 until the async
        /// query returns.
        /// </summary>
        [ContextMenu("ヒストリー初期化")]
        public void initializeHistory()
        {
            historyNum = 0;
            updateHistoryList();
        }

        async void updateHistoryList()
        {
            int num = await LeaderboardManager.GetHistoryList(historyList, gameSeed);
            historyNum = num;
        }
        #endregion

        /// <summary>
        /// Restores timeScale to 1 before saving and leaving, since the game may have been slowed
        /// or paused.
        /// </summary>
        public void moveToBase()
        {
            UnityEngine.Time.timeScale = 1;
            Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            Instance.deleteSuspendData();
            gotoBase();
        }

        /// <summary>
        /// Packs values into ints: dungeon is stage times 10 plus variation, e.g. stage 3 variation
        /// 2 gives 32; weapon is level times 10000 plus the two categories times 100 and 1, e.g.
        /// level 12 with 3 and 5 gives 120305. Without a setting or player those fields keep their
        /// defaults.
        /// </summary>
        public void sendHistory()
        {
            HistoryMini history = new HistoryMini();
            history.floor = GameManager.floor;
            if (setting != null)
            {
                history.difficulty = (int)setting.difficulty;
                history.dungeon = (int)setting.stageName * 10 + setting.stageVariation;
                HistoryMini.BIT bit = HistoryMini.BIT.None;
                if (Singleton<GameManager>.Instance.isCleared)
                {
                    bit |= HistoryMini.BIT.Clear;
                }
                if (Singleton<SystemManager>.Instance.isContinued)
                {
                    bit |= HistoryMini.BIT.Continued;
                }
                if (Singleton<SystemManager>.Instance.purchased)
                {
                    bit |= HistoryMini.BIT.Purchased;
                }
                history.setBit(bit);
            }

            Player player = GameManager.player;
            if (player != null)
            {
                if (player.inventory != null)
                {
                    //武器とかの変数
                    history.weapon = player.playerLevel * 100 * 100
                                              + (int)(player.inventory.getWeaponCategory(0)) * 100
                                              + (int)(player.inventory.getWeaponCategory(1));

                    history.accessory = (int)(player.inventory.getAccessoryCategory(0)) * 100 * 100
                                                + (int)(player.inventory.getAccessoryCategory(1)) * 100
                                                + (int)(player.inventory.getAccessoryCategory(2));
                }
            }
            history.uniqID = Instance.objectID;
            LeaderboardManager.SendHistory(history);
        }

        /// <summary>
        /// Static, so code can read it without Instance; it is rebuilt each time
        /// initializeMasterTable runs.
        /// </summary>
        public static MasterTable table { get; private set; }

        public bool isTutorial => playMode == PlayMode.Tutorial;

        public void initializeMasterTable(DifficultySettingResource difficulty)
        {
            table = new MasterTable(MasterTable, difficulty);
        }

        /// <summary>
        /// petID 0 means no pet, which setupPet checks before searching.
        /// </summary>
        public void removePet()
        {
            pet = null;
            petData.petID = 0;
        }

        public void takePet(PetData.Work pet)
        {
            this.pet = pet;
            petData.petID = pet.uniqueID;
        }

        void setupPet()
        {
            var petID = petData.petID;
            if(petID == 0)
            {
                return;
            }
            pet = petData.find(petID);
        }

        #region 周回プレイ
        /// <summary>
        /// Resets the scenario and sets gameMode to 1 for maniac or 2 otherwise before saving; the
        /// save is dropped if the mode is Tutorial.
        /// </summary>
        public void setupSecondRun(bool isManiac)
        {
            scenario.reset();
            userData.gameMode = isManiac ? 1 : 2;
            requestSave(true, AppSaveData.SaveOption.Normal);
        }
        #endregion

        /// <summary>
        /// Android only: gets the current activity and calls its _ShowRewardVideo method; the using
        /// blocks release the Java references.
        /// </summary>
        public static void ShowRewardVideo(string AdName)
        {
            using (AndroidJavaClass obj = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = obj.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                currentActivity.Call("_ShowRewardVideo", AdName);
            }
        }

        public MasterData masterData { get; set; } = new MasterData();

        public Scenario scenario { get; set; } = new Scenario();
        #region Userdata
        public string userName { get; set; } = "user0";
        /// <summary>
        /// Stored under the same PlayerPrefs key that initializeTitle reads at startup.
        /// </summary>
        public void changeName(string s)
        {
            userName = s;
            PlayerPrefs.SetString(LeaderboardManager.UserData.NAME, s);
        }

        public UserData userData { get; set; } = new UserData();
        #endregion

        public Storage storage { get; set; } = new Storage();

        public PetData petData { get; private set; } = new PetData();

        /// <summary>
        /// Binary form is five Int16 fields, one byte and four reserved Int32 zeros, 27 bytes in
        /// all; read must mirror write field for field, and values are cut to 16 bits.
        /// </summary>
        public class StageSetting
        {
            public GameDef.StageName stageName;
            public int stageVariation;
            public GameDef.Difficulty difficulty;
            public int bossLevel;
            public Scenario.ScenarioFlag activeSenario;
            public byte progress;
            public int recommendedLevel;

            public StageSetting()
            {
            }

            public StageSetting(GameDef.StageName stageType, int stageVariation, int bossLevel, Scenario.ScenarioFlag activeSenario, byte progress, GameDef.Difficulty difficulty, int recommendedLevel)
            {
                stageName = stageType;
                this.stageVariation = stageVariation;
                this.bossLevel = bossLevel;
                this.activeSenario = activeSenario;
                this.progress = progress;
                this.difficulty = difficulty;
                this.recommendedLevel = recommendedLevel;
            }

            /// <summary>
            /// Decided by the enum name containing Boss, so renaming stage members changes which
            /// stages count as boss stages.
            /// </summary>
            public bool isBossStage => stageName.ToString().Contains("Boss");

            public void read(BinaryReader reader)
            {
                stageName = (GameDef.StageName)reader.ReadInt16();
                stageVariation = reader.ReadInt16();
                difficulty = (GameDef.Difficulty)reader.ReadInt16();
                bossLevel = reader.ReadInt16();
                activeSenario = (Scenario.ScenarioFlag)reader.ReadInt16();
                progress = reader.ReadByte();
                //予約領域
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
            }

            public void write(BinaryWriter writer)
            {
                writer.Write((short)stageName);
                writer.Write((short)stageVariation);
                writer.Write((short)difficulty);
                writer.Write((short)bossLevel);
                writer.Write((short)activeSenario);
                writer.Write(progress);
                //予約領域
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
            }
        }

        /// <summary>
        /// Suspend records append to the 27-byte stage block an Int16 floor, a float playtime,
        /// three Int32 values, a byte portion, an Int32 flag and three reserved Int32s, 62 bytes in
        /// all; portion is cut to one byte.
        /// </summary>
        public class SuspendData
        {
            public int floor { get; private set; }
            public float playtime { get; private set; }
            public int worldSeed { get; private set; }
            public int itemSeed { get; private set; }
            public int hp { get; private set; }
            public int portion { get; private set; }
            public int flag { get; private set; }

            /// <summary>
            /// Only bit 0 of flag is used, set by the constructor when the run was continued.
            /// </summary>
            public bool isContinued => (flag & 1) != 0;

            public StageSetting setting { get; private set; } = new StageSetting();

            public SuspendData()
            {
            }

            public SuspendData(StageSetting setting, int floor, float playtime, int worldSeed, int itemSeed, int hp, int portion, bool isContinued)
            {
                this.setting = setting;
                this.floor = floor;
                this.playtime = playtime;
                this.worldSeed = worldSeed;
                this.itemSeed = itemSeed;
                this.hp = hp;
                this.portion = portion;
                if (isContinued)
                {
                    flag |= 1;
                }
            }

            /// <summary>
            /// Reads in exactly the order write uses; a stream from a different layout would shift
            /// every later field.
            /// </summary>
            public virtual void read(BinaryReader reader)
            {
                setting.read(reader);
                floor = reader.ReadInt16();
                playtime = reader.ReadSingle();
                worldSeed = reader.ReadInt32();
                itemSeed = reader.ReadInt32();
                hp = reader.ReadInt32();
                portion = reader.ReadByte();
                flag = reader.ReadInt32();
                //予約領域
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
            }

            public virtual void write(BinaryWriter writer)
            {
                setting.write(writer);
                writer.Write((short)floor);
                writer.Write(playtime);
                writer.Write(worldSeed);
                writer.Write(itemSeed);
                writer.Write(hp);
                writer.Write((byte)portion);
                writer.Write(flag);
                //予約領域
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
            }
        }
    }
}
