/*
 * Drives the in-game HUD: player HP and MP gauges, potion count, floor label, exit-key icon, item
 * tooltip, the common message line, and a life gauge for a boss or the last enemy hit. It also
 * turns on-screen buttons into AppInput triggers. Start wires most data through UniRx
 * ObserveEveryValueChanged subscriptions tied to this GameObject, while Update and LateUpdate poll
 * the rest each frame. A single `mode` gates the inventory, map and shop panels: each can open
 * only from Game, pauses the game and hides the HUD, and its exit restores Game and resumes. After
 * a game over, the continue panel offers a rewarded-video continue or a give-up that leads to the
 * result screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using app.manager;
using DG.Tweening;
using UniRx;

using app.gui;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Random = UnityEngine.Random;

namespace app
{
    /// <summary>
    /// Implements IUnityAdsListener so rewarded-video results reach OnUnityAdsDidFinish. Start
    /// registers the listener and OnDestroy removes it.
    /// </summary>
    public class HUDContoller : MonoBehaviour, IUnityAdsListener
    {


        // ゲーム情報 

        [SerializeField]
        Text FloorInformation;


        [SerializeField]
        Text HP;

        [SerializeField]
        Image LifeBar;

        [SerializeField]
        Image LifeBarDying;

        /// <summary>
        /// Layout expected by Start: element 0 is a leading piece, the last element is a trailing
        /// piece, and the elements between them are MP segments.
        /// </summary>
        [SerializeField]
        Image[] MP;

        [SerializeField]
        Text CommonMessage;

        [SerializeField]
        Text ItemText;

        [SerializeField]
        Color StmMax = Color.white;
        [SerializeField]
        Color StmLow = Color.black;

        /// <summary>
        /// Starts at -1 so the first Update that has an inventory writes the potion text, unless
        /// the count itself is -1.
        /// </summary>
        int oldPortionNum { get; set; } = -1;

        List<Image> mpList { get; set; } = new List<Image>();

        Vector3 itemTextPosition;

        [SerializeField]
        GameObject ExitKey; // 鍵を持っているかどうか

        [SerializeField]
        GUIShop Shop;

        [SerializeField]
        GUIMap Map;

        [SerializeField]
        app.gui.GuiInventory Inventory;

        [SerializeField]
        app.gui.GUIResult Result;

        [SerializeField]
        GUIMessageBox MBReview;

        [SerializeField]
        Text Portion;
        [SerializeField]
        Joystick JoyStick;
        [SerializeField]
        RectTransform MPBar;

        [SerializeField]
        GameObject MBContinuePanel;

        [SerializeField]
        GUIMessageBox MBContinue;

        [SerializeField]
        GUIMessageBox MBContinueFail;

        [SerializeField]
        Button PauseButton;

        [SerializeField]
        Character Boss;

        [SerializeField]
        GameObject BossLifeBar;

        [SerializeField]
        Image BossLifeBarUpper;

        [SerializeField]
        Image BossLifeBarUnder;
        
        [SerializeField]
        Text BossLifeBarText;

        [SerializeField]
        Image BulletTimeGauge;

        /// <summary>
        /// Last HP rate seen for the gauge target. LateUpdate compares it with targetHPRate to
        /// detect damage or healing.
        /// </summary>
        float oldHPRate { get; set; } = 1f;

        Player player { get; set; }

        /// <summary>
        /// Each button handler only sets a trigger in AppInput; the action itself is read from
        /// AppInput elsewhere. X and Y map to the arts triggers.
        /// </summary>
        public void onAttackA()
        {
            Singleton<AppInput>.Instance.setAttackATrigger();
        }
        public void onAttackB()
        {
            Singleton<AppInput>.Instance.setAttackBTrigger();
        }
        public void onAttackX()
        {
            Singleton<AppInput>.Instance.setArtsATrigger();
        }
        public void onAttackY()
        {
            Singleton<AppInput>.Instance.setArtsBTrigger();
        }
        public void onWeaponChange()
        {
            Singleton<AppInput>.Instance.setAttackBTrigger();
        }
        public void onItemUse()
        {
            Singleton<AppInput>.Instance.setItem();
        }
        public void onMenu()
        {

        }

        void onItemTextChanged(string text)
        {
            ItemText.text = text;
        }

        void onItemTextPositionChanged(Vector3 position)
        {
            itemTextPosition = position;
            // Lifts the anchor 16 world units above the reported position. The screen conversion
            // is deferred to LateUpdate through the flag below.
            itemTextPosition.y += 16.0f;
            updateItemTextPosition = true;
        }

        void onItemTextVisibilityChanged(bool flag)
        {
            ItemText.transform.parent.gameObject.SetActive(flag);
        }

        /// <summary>
        /// Set by position events and cleared in LateUpdate after the tooltip is moved, so the
        /// conversion runs at most once per frame.
        /// </summary>
        bool updateItemTextPosition { get; set; }

        /// <summary>
        /// Reset to 180 on every hit. LateUpdate counts it down with UI delta time only while there
        /// is no gauge target, and hides the gauge at zero.
        /// </summary>
        float gaugeHideTimer { get; set; }


        /// <summary>
        /// Ignored for null targets and in boss mode, where the gauge stays on the boss. When the
        /// target changes, the lower bar snaps to the given rate. Storing that rate in oldHPRate
        /// lets LateUpdate see the gap to the current rate and start the drain animation.
        /// </summary>
        void setGaugeTarget(Character target, float oldHPRate)
        {
            if (target == null)
            {
                return;
            }

            if (isBossMode)
            {
                return;
            }
            if (gaugeTarget != target)
            {
                BossLifeBarUnder.fillAmount = oldHPRate;
                BossLifeBarText.text = target.detail;
            }
            this.oldHPRate = oldHPRate;

            gaugeTarget = target;
            gaugeHideTimer = 180f;
            BossLifeBar.SetActive(true);
        }

        Character gaugeTarget { get; set; }


        /// <summary>
        /// Reads 0 when there is no target, so losing the target counts as a drop to empty.
        /// </summary>
        float targetHPRate
        {
            get { return gaugeTarget != null ? gaugeTarget.hpRate : 0f; }
        }

        /// <summary>
        /// bossGaugeFrom, bossGaugeTo and bossGaugeTimer drive the delayed lower bar; onDamageHit
        /// sets them and Update consumes them.
        /// </summary>
        float bossGaugeFrom { get; set; }

        float bossGaugeTo { get; set; }


        float bossGaugeTimer { get; set; }

        /// <summary>
        /// True only when a Boss is assigned in the inspector. It locks the gauge to that boss and
        /// disables auto-hiding.
        /// </summary>
        bool isBossMode { get; set; }

        public void Start()
        {
            // Cached here and replaced by registerPlayer whenever GameManager.playerI changes.
            player = GameManager.player;


            // アイテム情報の取得
            TextInformation ti = GameManager.Instance.itemText;
            ti.onPositionChanged += onItemTextPositionChanged;
            ti.onVisibilityChanged += onItemTextVisibilityChanged;
            ti.onTextChanged += onItemTextChanged;
            // The tooltip stays hidden until a visibility event turns it on.
            ItemText.transform.parent.gameObject.SetActive(false);

            GameManager.Instance.onShopRequested += onShopRequested;
            GameManager.Instance.onGameOver += onGameOver;
            GameManager.Instance.onGameClear += onResultClear;
            GameManager.Instance.onContinue += onContinue;



            Singleton<AppInput>.Instance.joyStick = JoyStick;


            // MP Gaugeの作成
            int mpnum = Singleton<SystemManager>.Instance.skillData.mp;

            // Width grows with MP capacity. For example, mpnum 3 gives 44 + 19.875 × 3 = 103.625.
            MPBar.sizeDelta = new Vector2(44 + 19.875f * mpnum, 16.0f);
            // mpList holds the leading piece, then mpnum segments, then the trailing piece. Update
            // walks mpList in this order, 25 MP per entry.
            mpList.Add(MP[0]);

            for (int i = 0; i < mpnum; i++)
            {
                mpList.Add(MP[i + 1]);
            }

            // Deactivates MP[mpnum+1] and later. For example, with 7 images and mpnum 3 it
            // deactivates MP[4] to MP[6]; Update later toggles every mpList entry by MP.
            for (int i = mpnum; i < MP.Length - 1; i++)
            {
                MP[i + 1].gameObject.SetActive(false);
            }

            mpList.Add(MP[MP.Length - 1]);
            // Places the trailing piece after the kept segments. For example, mpnum 3 gives x = 23
            // + 60 = 83.
            MP[MP.Length - 1].rectTransform.anchoredPosition = new Vector3(23f + 20f * mpnum, 0f);

            // Both hp and maxHP changes call onPlayerHpChanged. The int it receives is ignored,
            // because the method reads `player` directly.
            InventoryManager.Instance.ObserveEveryValueChanged(x => player.hp).Subscribe(onPlayerHpChanged).AddTo(gameObject);
            InventoryManager.Instance.ObserveEveryValueChanged(x => player.maxHP).Subscribe(onPlayerHpChanged).AddTo(gameObject);
            GameManager.Instance.ObserveEveryValueChanged(x =>x.playerI).Subscribe(x => registerPlayer(x)).AddTo(gameObject);

            // Clicks during an attack are dropped. The next line keeps the button non-interactable
            // for the same condition.
            PauseButton.OnClickAsObservable().Where(_ => !GameManager.player.isAttack).Subscribe(_ => onInventoryRequested()).AddTo(gameObject);
            GameManager.Instance.ObserveEveryValueChanged(x => !x.playerI.isAttack).SubscribeToInteractable(PauseButton).AddTo(gameObject);
            // The bullet-time gauge is shown only once the MainScenario03_Ruin flag is set. The
            // gauge value is on a 0–100 scale, so 50 gives fill 0.5.
            if (!Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario03_Ruin))
            {
                BulletTimeGauge.transform.parent.gameObject.SetActive(false);
            }
            else
            {

                GameManager.Instance.ObserveEveryValueChanged(x => x.playerI.bulletTimeGauge).Subscribe(x => BulletTimeGauge.fillAmount = x / 100.0f).AddTo(gameObject);
            }
            
            // ボス戦
            if(Boss != null)
            {
                
                // Boss mode shows the gauge at once and never hides it or follows other enemies.
                isBossMode = true;
                BossLifeBar.SetActive(true);
                gaugeTarget = Boss;
                BossLifeBarText.text = Boss.detail;
            }
            else
            {
                // Outside boss mode, the gauge follows EnemyManager.lastHitEnemy, and lastHitHP
                // becomes the rate the lower bar starts from.
                EnemyManager.Instance.ObserveEveryValueChanged(x => x.lastHitEnemy).Subscribe(a => setGaugeTarget(a,EnemyManager.Instance.lastHitHP)).AddTo(gameObject);
            }

            // 広告関連設定 --------------------------
            // Set advertisement event listeners
            Advertisement.AddListener(this);

            
            var mc = MBContinueFail;
            if (mc != null)
            {
                // OK on the ad-failure dialog returns the continue dialog to its Yes/No state.
                mc.ButtonOK.OnClickAsObservable().Subscribe(_ => doErrorContinue()).AddTo(gameObject);
            }
            

            // レビュー用 -----------------------------------
            if (MBReview != null)
            {
                // OK opens the store page, Yes stops future prompts, and No postpones them. Each
                // choice then goes on to the result screen.
                MBReview.ButtonOK.OnClickAsObservable().Subscribe(_ => openReviewURL()).AddTo(gameObject);
                MBReview.ButtonYes.OnClickAsObservable().Subscribe(_ => reviewDontShowAgain()).AddTo(gameObject);
                MBReview.ButtonNo.OnClickAsObservable().Subscribe(_ => reviewRemindLater()).AddTo(gameObject);
            }
                
        }

        /// <summary>
        /// Static so other HUD layouts can reuse it. The subscriptions live as long as the given
        /// gameObject. A and B follow the two weapon slots, and X and Y follow skill icons 0 and 1.
        /// </summary>
        public static void registerIcons(GameObject gameObject,Image IconA,Image IconB,Image IconX,Image IconY)
        {
            InventoryManager.Instance.ObserveEveryValueChanged(x => InventoryManager.inventory.weapons[0]).Subscribe(x => onWepEquipChange(x,IconA)).AddTo(gameObject);
            InventoryManager.Instance.ObserveEveryValueChanged(x => InventoryManager.inventory.weapons[1]).Subscribe(x => onWepEquipChange(x, IconB)).AddTo(gameObject);

            InventoryManager.Instance.ObserveEveryValueChanged(x => x.getSkillIcon(0)).Subscribe(x => setupIcon(IconX,x)).AddTo(gameObject);
            InventoryManager.Instance.ObserveEveryValueChanged(x => x.getSkillIcon(1)).Subscribe(x => setupIcon(IconY, x)).AddTo(gameObject);

        }

        static void setupIcon(Image sprite, Sprite img)
        {
            if (img == null)
            {
                // A default Color has alpha 0, so an empty skill slot becomes invisible without
                // being deactivated.
                sprite.color = new Color();
            }
            else
            {
                sprite.color = Color.white;
            }
            sprite.sprite = img;
        }

        void OnDestroy()
        {
            Advertisement.RemoveListener(this);
        }

        static void onWepEquipChange(ItemData i, Image img)
        {
            if (i == null)
            {
                // nullだけどみぎてのアイコンを出す
                img.sprite = Singleton<InventoryManager>.Instance.Resource.WeaponIcon[0].Items[0];
                return;
            }

            img.sprite = i.sprite;
        }

        void onPlayerHpChanged(int x)
        {

            // The rate is kept at or above 0 so negative HP never yields a negative fill. For
            // example, hp 30 with maxHP 120 gives 0.25.
            float hpRate = ((float)player.hp / (float)player.maxHP).max(0);


            // Only one of the two bar images is enabled at a time, so the dying look replaces the
            // normal bar rather than overlaying it.
            if (player.isDying)
            {

                LifeBar.enabled = false;
                LifeBarDying.enabled = true;
                LifeBarDying.fillAmount = hpRate;
            }
            else
            {
                LifeBar.enabled = true;
                LifeBarDying.enabled = false;
                LifeBar.fillAmount = hpRate; 
            }

            // For example, hp 30 and maxHP 120 give "30/120".
            HP.text = AppString.build(player.hp.ToString()).Append('/').Append(player.maxHP).ToString();


        }
        void registerPlayer(Player p)
        {
            player = p;
        }



        public enum Mode
        {
            Game,
            Inventory,
            Map,
            Shop,
        }

        /// <summary>
        /// Defaults to Game. Every Requested method checks it first, so only one panel can be open
        /// at a time.
        /// </summary>
        Mode mode { get; set; }

        void onShopRequested()
        {
            if (mode!= Mode.Game)
            {
                return;
            }
            mode = Mode.Shop;
            Shop.gameObject.SetActive(true);
            // The shop's cancel goes back through onShopExit, which resets the mode.
            Shop.cancelHandler = onShopExit;
            onPause();
        }

        public void onShopExit()
        {
            // Repeated cancels are no-ops once the mode has left Shop.
            if (mode != Mode.Shop)
            {
                return;
            }

            mode = Mode.Game;
            Shop.dispose();
            onExitPause();
        }

        public void onGameOver()
        {
            onPause();
            // Goes straight to the result screen; the continue offer is handled separately by
            // onContinue.
            onResultCore();
        }
        
        public void onResultClear()
        {
            onPause();
            gameObject.SetActive(false);
            Inventory.gameObject.SetActive(false);
            onResultCore();
        }

        /// <summary>
        /// Resets advertisePlayCount to 1, opens the store page, records the Review flag so the
        /// prompt is not shown again, and saves before moving on to the result screen.
        /// </summary>
        void openReviewURL()
        {
            Singleton<SystemManager>.Instance.advertisePlayCount = 1;
            Application.OpenURL("market://details?id=com.ElreVel.CursedDungeon");
            Singleton<SystemManager>.Instance.scenario.addSenario(Scenario.ScenarioFlag.Review);
            Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            MBReview.transform.parent.gameObject.SetActive(false);
            onResultCore();
        }
        void reviewRemindLater()
        {
            MBReview.transform.parent.gameObject.SetActive(false);
            onResultCore();

        }
        void reviewDontShowAgain()
        {
            MBReview.transform.parent.gameObject.SetActive(false);
            Singleton<SystemManager>.Instance.scenario.addSenario(Scenario.ScenarioFlag.Review);
            Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            onResultCore();
        }


        /// <summary>
        /// Shared end point for every path to the result screen: hides the HUD and inventory, shows
        /// Result and sends the play history.
        /// </summary>
        void onResultCore()
        {
            gameObject.SetActive(false);
            Inventory.gameObject.SetActive(false);
            Result.gameObject.SetActive(true);
            Singleton<SystemManager>.Instance.sendHistory();
        }
        
        public void onContinueClicked()
        {
            Debug.LogWarning($"点击了第一次复活的方法============");
            // Requests a rewarded video through SystemManager, tagged "PlayerRelive", the same
            // name as the method below.
            SystemManager.ShowRewardVideo("PlayerRelive");
        }
        public void PlayerRelive()
        {
            Debug.LogWarning($"进入PlayerRelive方法============");
            // Grants the EXP bonus, then continues. doContinue also hides the panel, so the
            // SetActive below repeats that step.
            Singleton<SystemManager>.Instance.setExpUP();
            doContinue();
            MBContinuePanel.gameObject.SetActive(false);
        }
        public void onGiveupClicked()
        {
            doGiveup();
        }

        public void onContinue()
        {
            
            // ここでコンティニューとギブアップのチェックを行う            
            onPause();
            MBContinuePanel.gameObject.SetActive(true);
            // The Yes label uses System2 text 49 for purchased users and 50 otherwise. Update
            // refreshes whether Yes is enabled each frame while the panel is open.
            MBContinue.ButtonYes.GetComponentInChildren<Text>(true).text = TextManager.getText(TextManager.Category.System2, Singleton<SystemManager>.Instance.purchased ? 49 : 50);
            MBContinue.enableYesNo();
            MBContinue.buttonYesEnabled = true;
        }
        void doErrorContinue()
        {
            MBContinue.ButtonYes.GetComponentInChildren<Text>(true).text = TextManager.getText(TextManager.Category.System2, Singleton<SystemManager>.Instance.purchased ? 49 : 50);
            MBContinueFail.gameObject.SetActive(false);
            MBContinue.enableYesNo();
        }
        /// <summary>
        /// Runs when the rewarded video fails; it shows the failure dialog over the continue panel.
        /// </summary>
        void onErrorContinue()
        {
            MBContinuePanel.gameObject.SetActive(true);
            MBContinueFail.gameObject.SetActive(true);
            MBContinueFail.enableOK();
        }
        void doContinue()
        {
            Debug.Log("Exit Pause"); 
            // Resumes before asking GameManager to continue, then closes the panel and clears
            // TouchEventHandler.
            onExitPause();
            Debug.Log("Reqest Continue;");
            GameManager.Instance.gameContinue();
            Debug.Log("Panel off;");
            MBContinuePanel.gameObject.SetActive(false);
            Singleton<TouchEventHandler>.Instance.clear();
        }
        void doGiveup()
        {
            MBContinuePanel.gameObject.SetActive(false);
            // advertisePlayCount becomes 4 only when it is 0; any other value is kept.
            if (Singleton<SystemManager>.Instance.advertisePlayCount == 0)
            {
                Singleton<SystemManager>.Instance.advertisePlayCount = 4;
            }
            onResultCore();
        }
        /// <summary>
        /// Mapの呼び出し
        /// </summary>
        public void onMapRequested()
        {
            if (mode!= Mode.Game)
            {
                return;
            }
            mode = Mode.Map;
            Map.gameObject.SetActive(true);
            // Map cancel goes back through onMapExit.
            Map.cancelHandler = onMapExit;
            onPause();
        }

        public void onMapExit()
        {
            if (mode != Mode.Map)
            {
                return;
            }

            mode = Mode.Game;
            Map.gameObject.SetActive(false);
            onExitPause();
        }


        public void onInventoryRequested()
        {
            
            if(mode != Mode.Game)
            {
                return;
            }

            mode = Mode.Inventory;
            // Unlike the shop, this pauses before activating the panel; then the cancel handler is
            // set.
            onPause();
            Inventory.gameObject.SetActive(true);
            Inventory.cancelHandler = onInventoryExit;
        }
        public void onInventoryExit()
        {

            if (mode != Mode.Inventory)
                return;
            // Disposes the inventory before returning to Game and resuming.
            Inventory.dispose();
            mode = Mode.Game;
            onExitPause();
        }

        void onPause()
        {
            // Deactivating this GameObject also stops its Update and LateUpdate until onExitPause
            // reactivates it.
            GameManager.Instance.requestPause();
            gameObject.SetActive(false);
        }


        void onExitPause()
        {
            GameManager.Instance.resume();
            gameObject.SetActive(true);
        }

        void Update()
        {
            // onDamageHit sets the timer to 40. The lower bar holds for the first 20 units of
            // player delta time, then moves linearly from bossGaugeFrom to bossGaugeTo. For
            // example, from 0.8 to 0.5 with the timer at 10 gives Lerp(0.5, 0.8, 0.5) = 0.65.
            if(bossGaugeTimer > 0)
            {
                bossGaugeTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Player);
                bossGaugeTimer = bossGaugeTimer.max(0);

                if(bossGaugeTimer <= BossLifeBarMagicNumber)
                {
                    BossLifeBarUnder.fillAmount = Mathf.Lerp(bossGaugeTo, bossGaugeFrom, bossGaugeTimer / BossLifeBarMagicNumber);
                }
            }

            // キーから受けたボタン入力をアクションに渡す
            if (mode == Mode.Game && !GameManager.Instance.isPaused)
            {

                // The pause key is ignored during an attack. Returning skips the rest of this
                // frame's HUD refresh.
                if (Singleton<AppInput>.Instance.isPause && !GameManager.player.isAttack)
                {
                    onInventoryRequested();
                    return;
                }
                if (Singleton<AppInput>.Instance.isMap)
                {
                    onMapRequested();
                    return;
                }
            }


            if (GameManager.Instance.Mode == GameManager.GameMode.Arena)
            {
                // Shows the arena wave plus one, passed through min(10). For example, wave 0 gives
                // "1F".
                FloorInformation.text = (GameManager.Instance.arenaWave + 1).min(10).ToString() + "F";
            }
            else if (GameManager.Instance.Mode == GameManager.GameMode.BossBattle)
            {
                FloorInformation.text = AppString.build("Lv.").Append(Singleton<SystemManager>.Instance.level).ToString();

            }
            else
                FloorInformation.text = AppString.build("Lv.").Append(Singleton<SystemManager>.Instance.level).Append(' ').Append(GameManager.floor).Append('F').ToString();

            // Each mpList entry covers 25 MP: full entries use StmMax, the partly filled one uses
            // StmLow, and entries above the current MP are hidden. For example, mp 60 gives
            // entries 0 and 1 full, entry 2 at 10/25 = 0.4, and the rest hidden.
            float mpgauge = 0.0f;

            for (int i = 0; i < mpList.Count; i++)
            {
                float uppermt = mpgauge + 25;

                if (player.mp >= uppermt)
                {
                    mpList[i].gameObject.SetActive(true);
                    mpList[i].color = StmMax;
                    mpList[i].fillAmount = 1f;
                }
                else if (player.mp >= mpgauge)
                {
                    mpList[i].gameObject.SetActive(true);
                    mpList[i].color = StmLow;
                    mpList[i].fillAmount = (float)(player.mp - mpgauge) / 25f;
                }
                else
                {
                    mpList[i].gameObject.SetActive(false);
                }

                mpgauge = uppermt;




            }

            // The text is rebuilt only when the count changes, not every frame.
            if (player.inventory != null && player.portionNum != oldPortionNum)
            {
                oldPortionNum = player.portionNum;
                Portion.text = AppString.build(oldPortionNum.ToString()).Append('/').Append(Singleton<SystemManager>.Instance.skillData.portionNum).ToString();
            }

            if (GameManager.Instance.hasExitKey)
            {
                ExitKey.SetActive(true);
            }
            else
            {
                ExitKey.SetActive(false);
            }

            if (MBContinuePanel != null && MBContinuePanel.gameObject.activeSelf)
            {
                // Yes is enabled while a rewarded video is ready or for purchased users.
                MBContinue.buttonYesEnabled = Advertisement.IsReady(GamePlayAdvertisement.PlacementID_RewardedVideo) || Singleton<SystemManager>.Instance.purchased;
            }
        }
        /// <summary>
        /// Always snaps the upper bar to the current rate. On a drop, the lower bar animates from
        /// its current fill over 40 units. Otherwise, as with healing or a fresh target, it snaps
        /// and cancels any animation.
        /// </summary>
        void onDamageHit(bool isUpdated)
        {

            initializeGauge(targetHPRate);
            if (isUpdated)
            {
                bossGaugeFrom = BossLifeBarUnder.fillAmount;
                bossGaugeTo = targetHPRate;
                bossGaugeTimer = BossLifeBarMagicNumber * 2;

            } else
            {
                BossLifeBarUnder.fillAmount = targetHPRate;
                bossGaugeTimer = 0;
            }

        }

        const float BossLifeBarMagicNumber = 20;

        void initializeGauge(float hpRate)
        {
            BossLifeBarUpper.fillAmount = hpRate;
        }


        private void LateUpdate()
        {
            if (updateItemTextPosition)
            {
                // Converts the stored world position with the UI camera after all Update calls
                // have run this frame.
                ItemText.transform.parent.position = RectTransformUtility.WorldToScreenPoint(GameCamera.uiCamera, itemTextPosition);
                updateItemTextPosition = false;
            }

            string m = GameManager.Instance.commonMessageText;
            if (!String.IsNullOrEmpty(m))
            {
                CommonMessage.gameObject.SetActive(true);
                CommonMessage.text = m;
            }
            else
            {
                CommonMessage.gameObject.SetActive(false);
            }
            // The message is cleared every frame after being read, so a sender must post it each
            // frame to keep it on screen.
            GameManager.Instance.clearCommonMessage();

            // Auto-hiding applies only outside boss mode and after the target is gone, counting
            // down from the 180 set by setGaugeTarget.
            if(!isBossMode)
            {
                if(gaugeTarget == null)
                {
                    if(BossLifeBar.activeSelf)
                    {
                        gaugeHideTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.UI);

                        if(gaugeHideTimer <= 0)
                        {
                            BossLifeBar.SetActive(false);
                        }
                    }
                }
            }

            if(oldHPRate != targetHPRate)
            {
                // A higher previous rate means HP fell, which starts the delayed drain; any other
                // change snaps.
                onDamageHit(oldHPRate > targetHPRate);
                oldHPRate = targetHPRate;
            }

        }

        // Implement IUnityAdsListener interface methods:
        public void OnUnityAdsReady(string placementId)
        {

        }

        public void OnUnityAdsDidError(string message)
        {
        }

        public void OnUnityAdsDidStart(string placementId)
        {
        }

        public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
        {
            // Define conditional logic for each ad completion status:
            if (placementId != GamePlayAdvertisement.PlacementID_RewardedVideo)
            {
                return;
            }

            if (showResult == ShowResult.Finished)
            {
                Singleton<SystemManager>.Instance.setExpUP();
                // Reward the user for watching the ad to completion.
                doContinue();
            }
            else if (showResult == ShowResult.Skipped)
            {
                Singleton<SystemManager>.Instance.setExpUP();
                doGiveup();
            }
            else if (showResult == ShowResult.Failed)
            {
                onErrorContinue();
            }
        }




    }





}
