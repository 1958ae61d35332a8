/*
 * Drives the title screen: Start hides every control, wires button and input subscriptions, and
 * then branches on the system play mode into first-run privacy and name registration, a
 * broken-save notice, or the normal title menu. The first-run path runs through the privacy
 * dialog, name entry and confirmation into startConnection, which stores a world seed and calls
 * startTitle to show the main menu. From the menu, starting play goes through the tutorial,
 * suspend-data and auto-aim checks before handing off to SystemManager, while the ranking panel,
 * notices, config, language and cloud-save dialogs open and close in place. The buttonMask flag
 * and the Ranking panel's active state are shared filters that keep one key press from acting on
 * two screens.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;
using UnityEngine.UI;

using UniRx;

using app.manager;
using app.gui;


namespace app
{
    public class GUITitle : MonoBehaviour
    {
        [SerializeField]
        private GUIMessageBox PrivacyPolicy;
        [SerializeField]
        private GUIMessageBox AutoAim;

        /// <summary>
        /// While true, the Start button, the Ranking button and pause/submit input are ignored;
        /// onRankingHide holds it for 10 frames after the ranking panel closes.
        /// </summary>
        private bool buttonMask { get; set; }

        /// <summary>
        /// Holds only the Start and Ranking buttons, added in Start, so the ranking panel can
        /// switch their interactivity as a group.
        /// </summary>
        private List<Selectable> buttons = new List<Selectable>();
        /// <summary>
        /// Passed to LeaderboardManager.GetRanking as the list to fill, then read back to build the
        /// ranking text.
        /// </summary>
        private List<History> ranking = new List<History>();


        [SerializeField]
        private Button NewGameButton;
        [SerializeField]
        private Button StartButton;
        [SerializeField]
        private Button RankingButton;
        [SerializeField]
        private InputFieldSelector Registration;
        [SerializeField]
        private Button Submit;
        [SerializeField]
        private GUIMessageBox MessageBox;
        [SerializeField]
        private Text WorldID;
        [SerializeField]
        private GUIMessageBox Ranking;
        [SerializeField]
        private Button ButtonPrivacyPolicy;
        [SerializeField]
        private Button ButtonCredit;
        [SerializeField]
        private Button ConfigButton;
        [SerializeField]
        private Button ExitConfig;
        [SerializeField]
        private Button NoticeButton;
        [SerializeField]
        private Text NoticeButtonText;
        [SerializeField]
        private Button ExitNotice;
        [SerializeField]
        private GameObject Config;
        [SerializeField]
        private GUIMessageBox MBNotice;
        [SerializeField]
        private GUIMessageBox MBSuspend;
        [SerializeField]
        private Dropdown Language;
        [SerializeField]
        private GameObject LanguageObj;
        [SerializeField]
        private GameObject NameInputText;
        [SerializeField]
        private GUIMessageBox NameConfirm;
        [SerializeField]
        private GUIMessageBox CloudSave;
        [SerializeField]
        private Button CloudSaveButton;
        [SerializeField]
        private GameObject MBSaveDataBroken;

        /// <summary>
        /// Counts calls to createDebugData; it is never reset.
        /// </summary>
        int createCount { get; set; }


        /// <summary>
        /// The check compares the count before the increment, so only the sixth call passes: calls
        /// one to five see 0 to 4 and return, and later calls see 6 or more. When it passes, it
        /// marks the tutorial and each main scenario up to the castle as started with set progress
        /// values, adds 100000 coins, sets level 40 with its table experience, and requests a save.
        /// </summary>
        public void createDebugData()
        {
            if (createCount++ != 5) { return; }

            Debug.Log("デバッグデータを作成しました");

            var scenario = SystemManager.Instance.scenario;

            scenario.addSenario(Scenario.ScenarioFlag.Tutorial);
            scenario.setProgress(Scenario.ScenarioFlag.Tutorial, 1);
            scenario.addSenario(Scenario.ScenarioFlag.MainScenario00_Cave);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario00_Cave, 2);

            scenario.addSenario(Scenario.ScenarioFlag.MainScenario01_Forest);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario01_Forest, 2);

            scenario.addSenario(Scenario.ScenarioFlag.MainScenario02_Swamp);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario02_Swamp, 2);

            scenario.addSenario(Scenario.ScenarioFlag.MainScenario03_Ruin);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario03_Ruin, 2);

            scenario.addSenario(Scenario.ScenarioFlag.MainScenario04_Sea);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario04_Sea, 2);

            scenario.addSenario(Scenario.ScenarioFlag.MainScenario05_Volcano);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario05_Volcano, 3);

            scenario.addSenario(Scenario.ScenarioFlag.MainScenario06_Castle);
            scenario.setProgress(Scenario.ScenarioFlag.MainScenario06_Castle, 2);

            SystemManager.Instance.userData.addCoin(100000u);
            SystemManager.Instance.userData.level = 40;
            SystemManager.Instance.userData.exp = GameManager.table.getExp(40);

            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
        }

        /// <summary>
        /// Opens the ranking panel with a placeholder text and an OK button, then requests the
        /// ranking for the current world seed. When the request completes, each entry becomes one
        /// line of rank, user name and play time separated by pipes, followed by a line with its
        /// message. For example, the first entry starts with 1 and the second with 2. The
        /// subscription is tied to this GameObject, so it ends when the object is destroyed.
        /// </summary>
        private void onRankingDisp()
        {
            buttons.interactable(false);
            Ranking.gameObject.SetActive(true);
            Ranking.enableOK();
            Ranking.text = "読み込み中";

            LeaderboardManager.GetRanking(
                ranking,
                SystemManager.Instance.masterData.seed
            ).ToObservable().Subscribe(
                _ =>
                {
                    var sb = AppString.build(string.Empty);

                    var index = 1;
                    foreach (var r in ranking)
                    {
                        sb.Append(index++).Append("|")
                            .Append(r.userName).Append("|")
                            .Append(History.getPlayTimeString(r.playtime)).Append("|\n")
                            .Append(r.message).Append("\n");
                    }

                    Ranking.text = sb.ToString();

                }
            ).AddTo(this.gameObject);
        }

        /// <summary>
        /// Re-enables the Start and Ranking buttons and hides the panel.
        /// </summary>
        private void onRankingHide()
        {
            buttons.interactable(true);
            Ranking.gameObject.SetActive(false);

            // The press that closed the panel could otherwise reach the Start or Ranking button,
            // or the pause/submit observer, in the same frames; the mask clears after 10 frames.
            buttonMask = true;

            Observable.TimerFrame(10).Subscribe(
                _ =>
                {
                    buttonMask = false;
                }
            ).AddTo(this.gameObject);
        }

        /// <summary>
        /// Sets the notice button label from message 139 and adds a "(NEW)" suffix while the
        /// configuration reports an unread notice.
        /// </summary>
        private void updateNotice()
        {
            if (SystemManager.Instance.configuration.checkNotice())
            {
                NoticeButtonText.text = TextManager.getText(TextManager.Category.Message, 139) + "(NEW)";
            }
            else
            {
                NoticeButtonText.text = TextManager.getText(TextManager.Category.Message, 139);
            }
        }

        /// <summary>
        /// Unity entry point: hides all menu controls first, so each play-mode branch below shows
        /// only the controls it needs.
        /// </summary>
        private void Start()
        {
            buttons.Add(StartButton);
            buttons.Add(RankingButton);

            StartButton.gameObject.SetActive(false);
            RankingButton.gameObject.SetActive(false);

            ConfigButton.gameObject.SetActive(false);
            NoticeButton.gameObject.SetActive(false);
            CloudSaveButton.gameObject.SetActive(false);
            Config.gameObject.SetActive(false);
            Registration.gameObject.SetActive(false);
            Submit.gameObject.SetActive(false);

            PrivacyPolicy.gameObject.SetActive(false);
            NewGameButton.gameObject.SetActive(false);

            ButtonPrivacyPolicy.gameObject.SetActive(false);
            ButtonCredit.gameObject.SetActive(false);

            MBSuspend.gameObject.SetActive(false);

            // On the suspend dialog, Yes resumes the suspended game and No starts a new session.
            MBSuspend.ButtonYes.OnClickAsObservable().Subscribe(
                _ =>
                {
                    startSuspend();
                }
            ).AddTo(this.gameObject);

            MBSuspend.ButtonNo.OnClickAsObservable().Subscribe(
                _ =>
                {
                    startGame();
                }
            ).AddTo(this.gameObject);

            // Starts the dropdown at the stored language so the first value-changed event reflects
            // a real choice.
            Language.value = (int)SystemManager.Instance.configuration.language;

            Language.OnValueChangedAsObservable().Subscribe(
                x =>
                {
                    TextManager.language = (TextManager.Language)x;
                    SystemManager.Instance.configuration.language = (byte)x;

                    updateNotice();

                    // The language change is written to stored configuration only outside Title
                    // mode; in Title mode only the in-memory values are updated.
                    if (SystemManager.Instance.playMode != SystemManager.PlayMode.Title)
                    {
                        SystemManager.Instance.saveConfigValue();
                    }
                }
            ).AddTo(this.gameObject);

            // ObserveEveryValueChanged polls the seed and emits the current value at once and then
            // on each change, so the World label follows every gotoTitle call.
            SystemManager.Instance.ObserveEveryValueChanged(g => g.masterData.seed).Subscribe(
                x =>
                {
                    WorldID.text = AppString.build("World >> ").Append(x).ToString();
                }
            ).AddTo(this.gameObject);

            switch (SystemManager.Instance.playMode)
            {
                // First run: only New Game is shown. It opens the privacy policy, where Yes moves
                // on to name registration and No closes the dialog.
                case SystemManager.PlayMode.PrivacyPolicy:

                    NewGameButton.gameObject.SetActive(true);

                    NewGameButton.OnClickAsObservable().Subscribe(
                        _ =>
                        {
                            LanguageObj.SetActive(false);


                            PrivacyPolicy.gameObject.SetActive(true);
                            PrivacyPolicy.enableYesNo();
                        }
                    ).AddTo(this.gameObject);



                    PrivacyPolicy.ButtonYes.OnClickAsObservable().Subscribe(
                        _ =>
                        {
                            register();
                        }
                    ).AddTo(this.gameObject);



                    PrivacyPolicy.ButtonNo.OnClickAsObservable().Subscribe(
                        _ =>
                        {
                            PrivacyPolicy.gameObject.SetActive(false);
                        }
                    ).AddTo(this.gameObject);

                    break;

                // A broken save shows its notice and leaves every menu button hidden.
                case SystemManager.PlayMode.Error:

                    MBSaveDataBroken.gameObject.SetActive(true);

                    break;

                case SystemManager.PlayMode.Title:

                    startConnection();

                    break;
            }

            // The config button and the config panel replace each other, so only one of them is
            // visible at a time.
            ConfigButton.OnClickAsObservable().Subscribe(
                _ =>
                {
                    ConfigButton.gameObject.SetActive(false);
                    Config.SetActive(true);
                }
            ).AddTo(this.gameObject);

            ExitConfig.OnClickAsObservable().Subscribe(
                _ =>
                {
                    ConfigButton.gameObject.SetActive(true);
                    Config.SetActive(false);
                }
            ).AddTo(this.gameObject);

            NoticeButton.OnClickAsObservable().Subscribe(
                _ =>
                {
                    NoticeButton.gameObject.SetActive(false);
                    MBNotice.gameObject.SetActive(true);
                    MBNotice.enableOK();
                }
            ).AddTo(this.gameObject);

            // Closing the notice clears its unread state, saves the configuration and redraws the
            // label, but only if the notice was unread.
            ExitNotice.OnClickAsObservable().Subscribe(
                _ =>
                {
                    NoticeButton.gameObject.SetActive(true);
                    MBNotice.gameObject.SetActive(false);

                    if (SystemManager.Instance.configuration.checkNotice())
                    {
                        SystemManager.Instance.configuration.updateNotice();
                        SystemManager.Instance.saveConfigValue();
                        updateNotice();
                    }
                }
            ).AddTo(this.gameObject);

            NameConfirm.ButtonYes.OnClickAsObservable().Subscribe(
                _ =>
                {
                    nameConfirm(true);
                }
            ).AddTo(this.gameObject);

            NameConfirm.ButtonNo.OnClickAsObservable().Subscribe(
                _ =>
                {
                    nameConfirm(false);
                }
            ).AddTo(this.gameObject);

            // OK, Yes and No on the auto-aim dialog store the auto-aim setting as 0, 1 and 2
            // respectively.
            AutoAim.ButtonOK.OnClickAsObservable().Subscribe(
                _ =>
                {
                    setupAutoAim(0);
                }
            ).AddTo(this.gameObject);

            AutoAim.ButtonYes.OnClickAsObservable().Subscribe(
                _ =>
                {
                    setupAutoAim(1);
                }
            ).AddTo(this.gameObject);

            AutoAim.ButtonNo.OnClickAsObservable().Subscribe(
                _ =>
                {
                    setupAutoAim(2);
                }
            ).AddTo(this.gameObject);


            // Cloud save flow: Yes starts the cloud operation, No closes the dialog, and OK (shown
            // after the result) is handled by onCloudSaveClosed.
            CloudSave.ButtonYes.OnClickAsObservable().Subscribe(
                _ =>
                {
                    onCloudSaveExecuted();
                }
            ).AddTo(this.gameObject);
            CloudSave.ButtonNo.OnClickAsObservable().Subscribe(
                _ =>
                {
                    CloudSave.gameObject.SetActive(false);
                }
            ).AddTo(this.gameObject);
            CloudSave.ButtonOK.OnClickAsObservable().Subscribe(
                _ =>
                {
                    onCloudSaveClosed();
                }
            ).AddTo(this.gameObject);

            CloudSaveButton.OnClickAsObservable().Subscribe(
                _ =>
                {
                    initCloudSave();
                }
            ).AddTo(this.gameObject);

            // Cloud save can only be pressed while SystemManager reports an authenticated session.
            SystemManager.Instance.ObserveEveryValueChanged(x => x.isAuthed).Subscribe(
                x =>
                {
                    this.CloudSaveButton.interactable = x;
                }
            ).AddTo(this.gameObject);

            updateNotice();
        }

        /// <summary>
        /// Opens the cloud save confirmation (message 140) with Yes and No buttons.
        /// </summary>
        private void initCloudSave()
        {
            CloudSave.text = TextManager.getText(TextManager.Category.Message, 140);
            CloudSave.gameObject.SetActive(true);
            CloudSave.enableYesNo();
        }

        /// <summary>
        /// Registers the result callback before calling openSavedGame, so the result can reach
        /// cloudSaveFinishHandler. The buttons are hidden while the operation runs.
        /// </summary>
        private void onCloudSaveExecuted()
        {
            SystemManager.Instance.onCloudSaveFinished = this.cloudSaveFinishHandler;
            SystemManager.Instance.openSavedGame(false);
            CloudSave.hideButtons();
        }

        private bool cloudSaveResult { get; set; }

        /// <summary>
        /// Shows OK with message 142 on success or 141 on failure, and stores the result so the OK
        /// handler knows which way to go.
        /// </summary>
        private void cloudSaveFinishHandler(bool flag)
        {
            CloudSave.enableOK();

            if (flag)
            {
                CloudSave.text = TextManager.getText(TextManager.Category.Message, 142);

            }
            else
            {
                CloudSave.text = TextManager.getText(TextManager.Category.Message, 141);
            }

            this.cloudSaveResult = flag;
        }


        /// <summary>
        /// After a successful cloud operation the game is reset; after a failure only the dialog
        /// closes.
        /// </summary>
        private void onCloudSaveClosed()
        {
            if (cloudSaveResult)
            {
                SystemManager.Instance.resetGame();
            }
            else
            {
                CloudSave.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Swaps the privacy dialog, New Game and language selector for the name field and the
        /// Submit button.
        /// </summary>
        private void register()
        {
            Registration.gameObject.SetActive(true);
            NameInputText.gameObject.SetActive(true);
            Submit.gameObject.SetActive(true);

            PrivacyPolicy.gameObject.SetActive(false);
            NewGameButton.gameObject.SetActive(false);
            LanguageObj.SetActive(false);


            // Submit is ignored while the name is empty. Otherwise it opens a Yes/No confirmation
            // with the entered name in place of "[n]" in message 112.
            Submit.OnClickAsObservable().Where(
                _ => !string.IsNullOrEmpty(Registration.text)
            ).Subscribe(
                _ =>
                {
                    NameConfirm.gameObject.SetActive(true);
                    NameConfirm.enableYesNo();
                    NameConfirm.text = TextManager.getText(TextManager.Category.Message, 112).Replace("[n]", Registration.text);
                }
            ).AddTo(this.gameObject);
        }

        /// <summary>
        /// On Yes, the name is stored in PlayerPrefs and on SystemManager, the first save is
        /// requested, and play mode becomes Title before the menu is shown. On No, only the dialog
        /// closes so the name can be edited.
        /// </summary>
        private void nameConfirm(bool flag)
        {
            if (flag)
            {
                NameConfirm.gameObject.SetActive(false);

                PlayerPrefs.SetString(LeaderboardManager.UserData.NAME, Registration.text);

                SystemManager.Instance.userName = Registration.text;
                SystemManager.Instance.requestFirstSave();
                SystemManager.Instance.playMode = SystemManager.PlayMode.Title;

                startConnection();
            }
            else
            {
                NameConfirm.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the name entry and menu buttons and shows the message box, then calls gotoTitle
        /// with seed 0, which hides the box again and shows the menu.
        /// </summary>
        public void startConnection()
        {
            StartButton.gameObject.SetActive(false);
            Registration.gameObject.SetActive(false);
            NameInputText.gameObject.SetActive(false);
            Submit.gameObject.SetActive(false);
            RankingButton.gameObject.SetActive(false);

            MessageBox.gameObject.SetActive(true);

            gotoTitle(0);
        }

        /// <summary>
        /// Awaits the master seed from the leaderboard service. On success that seed becomes the
        /// world; on failure a Yes/No retry prompt is shown. Yes runs startConnection again and
        /// hides the buttons, and No goes on with seed 0. Each failure adds a new pair of button
        /// subscriptions.
        /// </summary>
        async private void setConnectionInternal()
        {
            var (success, seed) = await LeaderboardManager.GetMasterSeed();

            if (success)
            {
                gotoTitle(seed);
            }
            else
            {
                MessageBox.text = "接続に失敗しました\n再試行しますか？";
                MessageBox.enableYesNo();

                MessageBox.ButtonYes.OnClickAsObservable().Subscribe(
                    _ =>
                    {
                        startConnection();
                        MessageBox.hideButtons();
                    }
                ).AddTo(this.gameObject);

                MessageBox.ButtonNo.OnClickAsObservable().Subscribe(
                    _ =>
                    {
                        gotoTitle(0);
                    }
                ).AddTo(this.gameObject);
            }
        }

        /// <summary>
        /// Storing the seed also updates the World label through the observer set up in Start.
        /// </summary>
        private void gotoTitle(int seed)
        {
            SystemManager.Instance.masterData.seed = seed;
            MessageBox.gameObject.SetActive(false);
            startTitle();
        }

        /// <summary>
        /// Skips the dialog when the auto-aim flag is already set. The auto-aim dialog enables both
        /// OK and Yes/No, so all three choices handled in Start are offered.
        /// </summary>
        private void onDispAutoAim()
        {

            if (SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.AutoAim))
            {
                onGameStart();
                return;
            }

            // 設定引き継ぎチェック
            if (SystemManager.Instance.configuration.autoAim > 0)
            {
                SystemManager.Instance.scenario.addSenario(Scenario.ScenarioFlag.AutoAim);
                SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Scenario);
                onGameStart();
                return;
            }

            StartButton.gameObject.SetActive(false);

            AutoAim.gameObject.SetActive(true);
            AutoAim.enableOK();
            AutoAim.enableYesNo();
        }

        /// <summary>
        /// Index 0, 1 or 2 comes from the dialog's OK, Yes or No button. The flag and the setting
        /// are both saved before play starts, so the dialog is not shown again.
        /// </summary>
        private void setupAutoAim(int index)
        {
            SystemManager.Instance.scenario.addSenario(Scenario.ScenarioFlag.AutoAim);
            SystemManager.Instance.configuration.autoAim = index;

            AutoAim.gameObject.SetActive(false);

            SystemManager.Instance.saveConfigValue();
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Scenario);
            onGameStart();
        }

        /// <summary>
        /// Without the tutorial flag the opening sequence plays. Otherwise, if suspend data exists
        /// and the suspend dialog is assigned, the player chooses between resuming and starting
        /// over; if not, a normal game starts.
        /// </summary>
        private void onGameStart()
        {

            if (!SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.Tutorial))
            {
                SystemManager.Instance.gotoOpening();
            }
            else
            {
                if (SystemManager.Instance.hasSuspendData() && this.MBSuspend != null)
                {
                    MBSuspend.gameObject.SetActive(true);
                    MBSuspend.enableYesNo();
                }
                else
                {
                    SystemManager.Instance.startGame();
                }
            }
        }

        private void startSuspend()
        {
            SystemManager.Instance.startSuspend();
        }

        private void startGame()
        {
            SystemManager.Instance.startGame();
        }

        /// <summary>
        /// Shows the main menu and subscribes its inputs. The Start and Ranking buttons, and
        /// pause/submit, act only while the ranking panel is hidden and buttonMask is clear.
        /// </summary>
        public void startTitle()
        {
            StartButton.gameObject.SetActive(true);

            Registration.gameObject.SetActive(false);
            Submit.gameObject.SetActive(false);

            ButtonPrivacyPolicy.gameObject.SetActive(true);

            ConfigButton.gameObject.SetActive(true);
            NoticeButton.gameObject.SetActive(true);
            CloudSaveButton.gameObject.SetActive(true);

            StartButton.OnClickAsObservable().Where(_ => !Ranking.gameObject.activeSelf).Where(_ => !this.buttonMask).Subscribe(
                _ =>
                {
                    this.onGameStart();
                }
            ).AddTo(this.gameObject);

            // The value is polled each frame and passes only when it becomes true, so holding
            // pause or submit calls gotoBase once per press, not once per frame.
            Singleton<AppInput>.Instance.ObserveEveryValueChanged(x => x.isPause || x.isSubmit).Where(_ => !Ranking.gameObject.activeSelf).Where(x => x).Where(_ => !this.buttonMask).Subscribe(
                _ =>
                {
                    SystemManager.Instance.gotoBase();
                }
            ).AddTo(this.gameObject);

            RankingButton.OnClickAsObservable().Where(_ => !Ranking.gameObject.activeSelf).Where(_ => !this.buttonMask).Subscribe(
                _ =>
                {
                    onRankingDisp();
                }
            ).AddTo(this.gameObject);

            // OKボタン

            Ranking.enableOK();

            // The OK handler checks that the panel is visible, so a stray click while it is hidden
            // does nothing.
            Ranking.ButtonOK.OnClickAsObservable().Where(_ => Ranking.gameObject.activeSelf).Subscribe(
                _ =>
                {
                    onRankingHide();
                }
            ).AddTo(this.gameObject);

            // Any change of the cancel state while the panel is visible, press or release, closes
            // it.
            Singleton<AppInput>.Instance.ObserveEveryValueChanged(x => x.isCancel).Where(_ => Ranking.gameObject.activeSelf).Subscribe(
                _ =>
                {
                    onRankingHide();
                }
            ).AddTo(this.gameObject);
        }

        /// <summary>
        /// Updated once per frame from Update.
        /// </summary>
        private GUIPadHelper helper { get; set; } = new GUIPadHelper();

        private void Update()
        {
            helper.update();
        }
    }
}
