/*
 * Sets up a boss room when it starts and then runs a three-step state machine every frame. Start
 * places the player and any pet by stage type, adjusts the camera, picks the drop level from
 * scenario progress and difficulty, and registers grass effects. Update moves from Battle to Win
 * once the boss is gone or dead, recording scenario progress and stopping the music. It then moves
 * from Win to Cleared when the boss has finished and the game is unpaused, opening the gate and
 * showing dialogs that pause the game until a button resumes it.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using app.manager;

namespace app
{
    public class BossArea : MonoBehaviour
    {
        /// <summary>
        /// States only advance Battle, then Win, then Cleared; no shown code moves them back.
        /// </summary>
        public enum State
        {
            Battle,

            Win,

            Cleared
        }

        /// <summary>
        /// Marks this boss as cleared in scenario progress, and tells whether this defeat is the
        /// first.
        /// </summary>
        public Scenario.ScenarioFlag Scenario = app.Scenario.ScenarioFlag.MainScenario00_Cave;

        [SerializeField]
        private Enemy Boss = null;

        [SerializeField]
        private GameObject Gate = null;

        [SerializeField]
        private RIP RIP = null;

        [SerializeField]
        private GameDef.StageType Category = GameDef.StageType.MarbleBoss;

        [SerializeField]
        private GUIMessageBox Message = null;

        [SerializeField]
        private GUIMessageBox BOSSVideoMessage = null;

        [SerializeField]
        private PooledEffect[] Grasses = null;

        /// <summary>
        /// The auto-property starts at the enum default, Battle, so every room begins in battle.
        /// </summary>
        private BossArea.State state { get; set; }

        /// <summary>
        /// True only if the Scenario flag was not yet set when the boss died; it decides whether
        /// Message is shown.
        /// </summary>
        private bool isFirstDefeat { get; set; }

        private RIPGenerator rip = new RIPGenerator();

        private void Start()
        {
            // The gate's position is stored as the treasure position even though the gate is only
            // activated later, on clearing.
            if (this.Gate != null)
            {
                GameManager.Instance.bosstreasurePosition = this.Gate.transform.position;
            }
            if (this.Category == GameDef.StageType.MarbleBoss)
            {
                // MarbleBoss starts the player 6 blocks below the origin, clamps the camera x
                // limits to plus or minus 2.5 blocks and raises the camera target by 32.
                this.setPlayerPosition(new Vector3(0f, -Extentions.block(6f)));
                var camera = GameManager.gameCamera;
                camera.cameraLimitXMin = -Extentions.block(2.5f);
                camera.cameraLimitXMax = Extentions.block(2.5f);
                camera.targetOffset = new Vector3(0f, 32f, 0f);
            }
            else if (this.Category == GameDef.StageType.ForestBoss)
            {
                var camera = GameManager.gameCamera;
                this.setPlayerPosition(new Vector3(0f, -Extentions.block(2f)));
                camera.cameraLimitXMin = 0f;
                camera.cameraLimitXMax = 0f;
            }
            else if (this.Category == GameDef.StageType.CaveBoss)
            {
                this.setPlayerPosition(new Vector3(0f, -Extentions.block(3f)));
            }
            else if (this.Category == GameDef.StageType.SandBossManiac)
            {
                this.setPlayerPosition(new Vector3(-Extentions.block(3f), 0f));
                // PI radians is half a turn from direction 0.
                GameManager.player.moveDirection = Mathf.PI;
            }
            else if (this.Category == GameDef.StageType.MaskarianBoss)
            {
                GameManager.gameCamera.targetOffset = new Vector3(0f, 32f, 0f);
                this.setPlayerPosition(new Vector3(0f, -Extentions.block(3f)));
            }
            else if (this.Category == GameDef.StageType.MysteryBoss)
            {
                this.setPlayerPosition(new Vector3(0f, -Extentions.block(2f)));
                GameManager.gameCamera.targetOffset = new Vector3(0f, 64f, 0f);
            }
            else if (this.Category == GameDef.StageType.DarkOneBoss)
            {
                this.setPlayerPosition(new Vector3(0f, -Extentions.block(1f)));
            }
            else if (this.Category == GameDef.StageType.ColossBoss)
            {
                this.setPlayerPosition(new Vector3(0f, -500f, 0f));
                GameManager.gameCamera.targetOffset = new Vector3(0f, 32f, 0f);
            }
            else if (this.Category == GameDef.StageType.SanctuaryBoss)
            {
                this.setPlayerPosition(new Vector3(0f, -32f, 0f));
            }
            else
            {
                // Any stage type not listed above fixes the camera and places the player at the
                // origin.
                GameManager.gameCamera.isFixed = true;
                this.setPlayerPosition(Vector3.zero);
            }
            // Before the forest scenario is reached, the drop level is WepB whatever the
            // difficulty. Afterwards, Easy gives MaterialA and Normal or Hard gives MaterialB. Any
            // other difficulty leaves dropLevel as it was.
            if (SystemManager.Instance.scenario.isScenario(app.Scenario.ScenarioFlag.MainScenario01_Forest) == false)
            {
                GameManager.Instance.dropLevel = MasterTable.DropLevel.WepB;
            }
            else
            {
                if (SystemManager.Instance.setting.difficulty == GameDef.Difficulty.Easy)
                {
                    GameManager.Instance.dropLevel = MasterTable.DropLevel.MaterialA;
                }
                else if (SystemManager.Instance.setting.difficulty == GameDef.Difficulty.Normal ||
                         SystemManager.Instance.setting.difficulty == GameDef.Difficulty.Hard)
                {
                    GameManager.Instance.dropLevel = MasterTable.DropLevel.MaterialB;
                }
            }
            // An unassigned or empty array is skipped.
            if (this.Grasses != null && this.Grasses.Length > 0)
            {
                GameManager.Instance.initializeGrasses(this.Grasses);
            }
        }
        
        private void setPlayerPosition(Vector3 position)
        {
            GameManager.player.position = position;
            // The pet is moved to the same spot so that it starts beside the player.
            if(GameManager.Instance.petI != null)
            {
                GameManager.Instance.petI.transform.position = position;
            }
        }

        private void resume()
        {
            GameManager.Instance.resume();
            this.Message.gameObject.SetActive(false);
        }

        private void Update()
        {
            switch(this.state)
            {
                case BossArea.State.Battle:
                    // Unity's null check is also true for a destroyed object, so a destroyed or
                    // unassigned Boss counts as a defeat straight away.
                    if (this.Boss == null || this.Boss.isDead)
                    {
                        this.state = BossArea.State.Win;
                        GameManager.Instance.isBossDefeated = true;
                        // This check runs before addScenarioProgress below, so it sees progress as
                        // it was before this defeat.
                        if (SystemManager.Instance.scenario.isScenario(this.Scenario) == false)
                        {
                            this.isFirstDefeat = true;
                        }
                        // Only a Sanctuary boss beaten on Normal opens the ManiacOpened flag.
                        if (this.Category == GameDef.StageType.SanctuaryBoss && SystemManager.Instance.setting.difficulty == GameDef.Difficulty.Normal)
                        {
                            SystemManager.Instance.scenario.addSenario(app.Scenario.ScenarioFlag.ManiacOpened);
                        }
                        SystemManager.Instance.addScenarioProgress(this.Scenario);
                        BgmManager.Instance.stopBGM();
                    }
                    break;

                case BossArea.State.Win:
                    // The clear step waits while the game is paused.
                    if (GameManager.Instance.isPaused == false)
                    {
                        // Win waits for isDeadEnd, a later condition than the isDead that ended
                        // Battle.
                        if (this.Boss == null || this.Boss.isDeadEnd)
                        {
                            if (this.Message != null && this.isFirstDefeat)
                            {
                                this.Message.gameObject.SetActive(true);
                                this.Message.enableOK();
                                // This is the first of up to two pause requests in this step; each
                                // dialog's button calls resume once.
                                GameManager.Instance.requestPause();
                                // AddTo ties the subscription to this GameObject, so it is
                                // disposed when the object is destroyed.
                                this.Message.ButtonOK.OnClickAsObservable().Subscribe(delegate (UniRx.Unit _)
                                {
                                    this.resume();
                                }).AddTo(this.gameObject);
                            }
                            if (this.Gate != null)
                            {
                                this.Gate.SetActive(true);
                            }
                            // Cleared has no case body, so this block runs only once.
                            this.state = BossArea.State.Cleared;
                            BgmManager.Instance.playFade(1, 300);
                            // The video offer is shown on every clear, not only on the first
                            // defeat.
                            this.BOSSVideoMessage.gameObject.SetActive(true);
                            GameManager.Instance.requestPause();
                            this.BOSSVideoMessage.enableYesNo();
                            this.BOSSVideoMessage.ButtonYes.OnClickAsObservable().Subscribe(delegate (UniRx.Unit _)
                            {
                                this.BOSSVideoYes();
                            }).AddTo(this.gameObject);
                            this.BOSSVideoMessage.ButtonNo.OnClickAsObservable().Subscribe(delegate (UniRx.Unit _)
                            {
                                this.BOSSVideoNo();
                            }).AddTo(this.gameObject);
                        }
                    }
                    break;
                case BossArea.State.Cleared:
                    break;
            }
            // The RIP generator is updated every frame, whatever the state.
            this.rip.update(this.RIP);
        }


        public void BOSSVideoYes()
        {
            Debug.LogWarning("观看BOSS房激励视频==========");
            // Only asks for the video; the dialog stays open and the game stays paused until
            // BOSSVideoReward closes it.
            SystemManager.ShowRewardVideo("BOSS");
        }

        /// <summary>
        /// Declining closes the dialog and resumes without any reward.
        /// </summary>
        public void BOSSVideoNo()
        {
            Debug.LogWarning("取消观看BOSS房激励视频========");
            this.BOSSVideoMessage.gameObject.SetActive(false);
            GameManager.Instance.resume();
        }

        /// <summary>
        /// Closes the video dialog, resumes the game and adds a fixed 300 coins.
        /// </summary>
        public void BOSSVideoReward()
        {
            Debug.LogWarning("获得BOSS房激励视频奖励========");
            this.BOSSVideoMessage.gameObject.SetActive(false);
            GameManager.Instance.resume();
            SystemManager.Instance.userData.addCoin(300);
        }
    }
}
