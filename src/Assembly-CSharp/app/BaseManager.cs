/*
 * Runs the home village scene, where each facility is opened by a method that shows its GameObject
 * or message box and pauses the scene. The facilities are the shops, chest box, trainer, ending
 * prompt, enemy library prompt, stage select and time gate. Most facilities are closed by a
 * matching method that hides or disposes the UI and then resumes, and several of these request a
 * save first. Pausing goes through pause and resume, which guard one isPaused flag, toggle the
 * pause button and drive a PauseHelper loaded in Start with the player, the object pool parent and
 * PauseObjects. Update opens the inventory on pause input and otherwise ticks the mine. The time
 * gate is a two-step dialog whose chosen mode waits in isManiacMode until the game resets.
 */
using System;
using DG.Tweening;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using app.gui;
using app.manager;

namespace app
{
    /// <summary>
    /// Reached by other components, such as the village treasure box, through BaseManager.Instance.
    /// </summary>
    public class BaseManager : Singleton<BaseManager>
    {
        [SerializeField]
        private GameObject WeaponShop = null;

        [SerializeField]
        private GameObject ExchangeShop = null;

        [SerializeField]
        private GameObject OrbShop = null;

        [SerializeField]
        private GameObject VarietyStore = null;

        [SerializeField]
        private GameObject CustomizeShop = null;

        [SerializeField]
        private GameObject Chestbox = null;

        /// <summary>
        /// Its transform is handed to the pause helper in Start, so whatever sits under it is
        /// paused along with the player and the pooled objects.
        /// </summary>
        [SerializeField]
        private GameObject PauseObjects = null;

        [SerializeField]
        private GameObject StageSelect = null;

        [SerializeField]
        private GameObject PauseButton = null;

        [SerializeField]
        private GUIMessageBox EnemyLibraryWindow = null;

        [SerializeField]
        private GuiInventory Inventory = null;

        [SerializeField]
        private GameObject Village = null;

        /// <summary>
        /// calcCount runs on every frame that does not open the inventory.
        /// </summary>
        [SerializeField]
        private Mine Mine = null;

        /// <summary>
        /// Passed to GameManager.initializeGrasses once in Start.
        /// </summary>
        [SerializeField]
        private PooledObject[] GrassEffects = null;

        [SerializeField]
        private GUIMessageBox TrainerMBox = null;

        [SerializeField]
        private GUIMessageBox EndingMBox = null;

        [SerializeField]
        private GUIMessageBox TimeGate = null;

        [SerializeField]
        private GameObject TimeGateText = null;

        [SerializeField]
        private GUIMessageBox TimeGateConfirm = null;

        /// <summary>
        /// Does the actual pausing of the registered transforms; the isPaused flag on this class
        /// decides whether it is called.
        /// </summary>
        private PauseHelper helper { get; set; } = new PauseHelper();

        private Behaviour[] pauseCharacters { get; set; }

        private Behaviour[] pausePlayers { get; set; }

        private Behaviour[] pausePools { get; set; }

        private void Start()
        {
            SystemManager.Instance.suspendData = null;
            // These registrations have to come before any pause call, including the one onDungeon
            // can make further down in this same Start.
            helper.addTransform(GameManager.player.transform);
            helper.addTransform(GameManager.objectPoolParent);
            helper.addTransform(PauseObjects.transform);
            GameManager.Instance.initializeShop();
            SystemManager.Instance.playMode = SystemManager.PlayMode.Base;
            GameManager.Instance.initializeGrasses(GrassEffects);
            // Faces the player downward (-π/2 radians) and puts it at a fixed spawn point before
            // the camera is reset.
            GameManager.player.moveDirection = -Mathf.PI / 2f;
            GameManager.player.transform.position = new Vector3(8.8f, 22.0f, 0f);
            GameManager.gameCamera.reset();
            // When the world map was requested, the stage select opens at once and the flag is
            // cleared, so the next arrival at the base shows the village.
            if (SystemManager.Instance.showWorldMap)
            {
                this.onDungeon();
                SystemManager.Instance.showWorldMap = false;
            }
        }

        /// <summary>
        /// Written by onTimeGateConfirm and read by onTimeGateExecuted; it carries the choice
        /// between the two steps of the time gate dialog.
        /// </summary>
        private bool isManiacMode { get; set; }

        private void Update()
        {
            // The inventory opens only when pause input is seen, the player is not mid-attack and
            // the helper is not already paused, so it cannot stack over another open facility.
            if (AppInput.Instance.isPause && !GameManager.player.isAttack && !helper.isPaused)
            {
                this.onInventoryRequested();
            }
            else
            {
                // On the frame the inventory opens, the mine count is not advanced.
                this.Mine.calcCount();
            }
        }

        /// <summary>
        /// Both pause and resume return early when the flag already matches, so calls do not nest:
        /// a single resume undoes any number of pause calls.
        /// </summary>
        public bool isPaused { get; private set; }

        public void pause()
        {
            if (this.isPaused)
            {
                return;
            }
            this.isPaused = true;
            this.PauseButton.gameObject.SetActive(false);
            this.helper.pause();
        }

        public void resume()
        {
            if (!this.isPaused)
            {
                return;
            }
            this.isPaused = false;
            this.PauseButton.gameObject.SetActive(true);
            this.helper.resume();
        }

        public void dispTrainer()
        {
            this.TrainerMBox.gameObject.SetActive(true);
            this.TrainerMBox.enableYesNo();
            this.pause();
        }

        public void hideTrainer()
        {
            this.TrainerMBox.gameObject.SetActive(false);
            this.resume();
        }

        public void onTreasureBoxOpen()
        {
            this.pause();
        }

        public void onTreasureBoxFinished()
        {
            this.resume();
        }

        public void onInventoryRequested()
        {
            // The inventory's cancel handler is pointed here, so closing it runs onInventoryExit,
            // which disposes it and resumes.
            this.pause();
            this.Inventory.gameObject.SetActive(true);
            this.Inventory.cancelHandler = onInventoryExit;
        }

        public void onInventoryExit()
        {
            this.Inventory.dispose();
            this.resume();
        }

        public void onGotoTutorial()
        {
            SystemManager.Instance.gotoTutorial();
        }

        public void onDispEnding()
        {
            this.EndingMBox.gameObject.SetActive(true);
            this.EndingMBox.enableYesNo();
            this.pause();
        }

        public void onHideEnding()
        {
            this.EndingMBox.gameObject.SetActive(false);
            this.resume();
        }

        /// <summary>
        /// The end flag is added and a save requested before the scene changes to the ending.
        /// </summary>
        public void onGotoEnding()
        {
            SystemManager.Instance.scenario.addSenario(Scenario.ScenarioFlag.MainSenarioEnd);
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            SystemManager.Instance.gotoEnding();
        }

        public void onWeaponShopEnter()
        {
            this.WeaponShop.gameObject.SetActive(true);
            this.pause();
        }

        /// <summary>
        /// The weapon shop is closed through its GUIShop component's dispose rather than
        /// SetActive(false), and its save passes false as the first argument where the other shop
        /// exits pass true.
        /// </summary>
        public void onWeaponShopExit()
        {
            this.WeaponShop.GetComponent<GUIShop>().dispose();
            SystemManager.Instance.requestSave(false, AppSaveData.SaveOption.Normal);
            this.resume();
        }

        public void onExchangeShopEnter()
        {
            this.ExchangeShop.gameObject.SetActive(true);
            this.pause();
        }

        public void onExchangeShopExit()
        {
            this.ExchangeShop.gameObject.SetActive(false);
            this.resume();
        }

        public void onVarietyStoreEnter()
        {
            this.VarietyStore.gameObject.SetActive(true);
            this.pause();
        }

        public void onVarietyStoreExit()
        {
            this.VarietyStore.gameObject.SetActive(false);
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            this.resume();
        }

        public void onCustomizeShopEnter()
        {
            this.CustomizeShop.gameObject.SetActive(true);
            this.pause();
        }

        public void onCustomizeShopExit()
        {
            this.CustomizeShop.gameObject.SetActive(false);
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            this.resume();
        }

        public void onOrbShopEnter()
        {
            this.OrbShop.gameObject.SetActive(true);
            this.pause();
        }

        public void onOrbShopExit()
        {
            this.OrbShop.gameObject.SetActive(false);
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            this.resume();
        }

        /// <summary>
        /// Music index 1 plays over the stage select and index 0 over the village; the village is
        /// hidden for as long as the stage select is shown.
        /// </summary>
        public void onDungeon()
        {
            this.StageSelect.gameObject.SetActive(true);
            BgmManager.Instance.play(1);
            this.pause();
            this.Village.gameObject.SetActive(false);
        }

        public void onDungeonExit()
        {
            this.StageSelect.gameObject.SetActive(false);
            BgmManager.Instance.play(0);
            this.Village.gameObject.SetActive(true);
            this.resume();
        }

        public void openEnemyLibraryWindow()
        {
            this.pause();
            this.EnemyLibraryWindow.gameObject.SetActive(true);
            this.EnemyLibraryWindow.enableYesNo();
        }

        public void closeEnemyLibraryWindow()
        {
            this.EnemyLibraryWindow.gameObject.SetActive(false);
            this.resume();
        }

        public void gotoEnemyLibrary()
        {
            SystemManager.Instance.gotoEnemyLibrary();
        }

        public void onChestbox()
        {
            this.Chestbox.gameObject.SetActive(true);
            this.pause();
        }

        public void onChestboxClosed()
        {
            this.Chestbox.gameObject.SetActive(false);
            this.resume();
        }

        public void onFarmEntered()
        {
            SystemManager.Instance.gotoFarm();
        }

        public void onTimeGate()
        {
            this.pause();
            this.TimeGate.gameObject.SetActive(true);
            this.TimeGate.enableYesNo();
            // Until ManiacOpened is set, the extra text and the No button stay hidden.
            if (SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.ManiacOpened))
            {
                this.TimeGateText.SetActive(true);
                this.TimeGate.ButtonNo.gameObject.SetActive(true);
            }
            else
            {
                this.TimeGateText.SetActive(false);
                this.TimeGate.ButtonNo.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves from the first dialog to the confirmation dialog without resuming, so the scene
        /// stays paused.
        /// </summary>
        public void onTimeGateConfirm(bool isManiac)
        {
            this.isManiacMode = isManiac;
            this.TimeGate.gameObject.SetActive(false);
            this.TimeGateConfirm.gameObject.SetActive(true);
            this.TimeGateConfirm.enableYesNo();
        }

        public void onTimeGateExecuted()
        {
            SystemManager.Instance.setupSecondRun(this.isManiacMode);
            // Both buttons are disabled so the confirmation cannot fire again during the 5 Update
            // frames before resetGame.
            this.TimeGateConfirm.buttonYesEnabled = false;
            this.TimeGateConfirm.buttonNoEnabled = false;
            // AddTo(this) ties the timer to this component, so if it is destroyed within those 5
            // frames the reset does not run.
            Observable.TimerFrame(5, FrameCountType.Update).Subscribe(delegate(long _)
             {
                 SystemManager.Instance.resetGame();
             }).AddTo(this);
        }

        /// <summary>
        /// Only updates scenario state and saves with the Scenario option; no UI changes and no
        /// pause.
        /// </summary>
        public void onSanctuaryAppeared()
        {
            SystemManager.Instance.scenario.addSenario(Scenario.ScenarioFlag.MainScenario08_Sanctuary);
            SystemManager.Instance.scenario.setProgress(Scenario.ScenarioFlag.MainSenarioEnd, 1);
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Scenario);
        }

        /// <summary>
        /// Hides both time gate dialogs whichever one was showing; isManiacMode keeps its value
        /// until the next confirmation overwrites it.
        /// </summary>
        public void onTimeGateCanceled()
        {
            this.TimeGate.gameObject.SetActive(false);
            this.TimeGateConfirm.gameObject.SetActive(false);
            this.resume();
        }
    }
}
