/*
 * A village treasure chest that becomes usable once SystemManager.currentTime has moved more than
 * 600 past the stored treasureBoxTime. Players with purchased set open it straight away. Everyone
 * else gets a yes/no prompt offering a reward video, and BaseManager keeps the scene paused while
 * the prompt is up. Opening stamps the time, saves, generates Special treasures and drops them at
 * the box. Ad results for the rewarded video placement are handled as follows: Finished gives
 * exp-up and the treasure, Skipped gives exp-up only, and Failed shows an error box whose OK
 * button resumes.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;

namespace app
{
    public class BaseTreasureBox : MonoBehaviour, IUnityAdsListener
    {
        /// <summary>
        /// Reused buffer that is cleared before each generateTreasure call fills it.
        /// </summary>
        private List<DropData> treasures { get; } = new List<DropData>();

        [SerializeField]
        private GUIMessageBox MBox = null;

        [SerializeField]
        private ButtonInteractable Interactable = null;

        [SerializeField]
        private SpriteRenderer TBoxSprite = null;

        [SerializeField]
        private GUIMessageBox MBoxError = null;

        private bool isRegistered { get; set; }

        /// <summary>
        /// The button subscriptions live as long as this GameObject.
        /// </summary>
        private void Awake()
        {
            this.MBox.ButtonYes.OnClickAsObservable().Subscribe(delegate (UniRx.Unit _)
            {
                this.onYes();
            }).AddTo(gameObject);
            this.MBox.ButtonNo.OnClickAsObservable().Subscribe(delegate (UniRx.Unit _)
            {
                this.onNo();
            }).AddTo(gameObject);
            this.MBoxError.ButtonOK.OnClickAsObservable().Subscribe(delegate (UniRx.Unit _)
            {
                this.doError();
            }).AddTo(gameObject);
            // Starts hidden and non-interactable; the first Update then enables it if the cooldown
            // has already passed.
            this.setDisabled(true);
        }

        private void doError()
        {
            BaseManager.Instance.onTreasureBoxFinished();
            MBoxError.gameObject.SetActive(false);
        }

        private void onError()
        {
            MBoxError.gameObject.SetActive(true);
            MBoxError.enableOK();
        }

        private void setDisabled(bool flag)
        {
            // One flag both hides the sprite and blocks interaction, so the box is never visible
            // while unusable or usable while invisible.
            this.TBoxSprite.enabled = !flag;
            this.Interactable.disabled = flag;
        }

        public void onInteract()
        {
            // Purchasers skip the prompt; the resume inside finishTreasure then does nothing,
            // because BaseManager.resume returns early when the scene is not paused.
            if (SystemManager.Instance.purchased)
            {
                this.finishTreasure();
            }
            else
            {
                BaseManager.Instance.onTreasureBoxOpen();
                this.MBox.gameObject.SetActive(true);
                this.MBox.enableYesNo();
            }
        }

        /// <summary>
        /// Closes the prompt and resumes the base before the reward video is requested.
        /// </summary>
        private void onYes()
        {
            Debug.LogWarning("点击了城镇宝箱的视频播放按钮============");
            BaseManager.Instance.onTreasureBoxFinished();
            this.MBox.gameObject.SetActive(false);
            SystemManager.ShowRewardVideo("BaseTreasure");
        }

        private void onNo()
        {
            BaseManager.Instance.onTreasureBoxFinished();
            this.MBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Checked every frame. Example: with treasureBoxTime 1000, currentTime 1600 gives a
        /// difference of 600 and the box stays disabled, while 1601 gives 601 and enables it.
        /// </summary>
        private void Update()
        {
            if (SystemManager.Instance.currentTime - SystemManager.Instance.userData.treasureBoxTime > 600L)
            {
                this.setDisabled(false);
            }
            else
            {
                this.setDisabled(true);
            }
        }

        private void OnDestroy()
        {
            if (this.isRegistered)
            {
                Advertisement.RemoveListener(this);
                this.isRegistered = false;
            }
        }

        private void OnDisable()
        {
            if (this.isRegistered)
            {
                Advertisement.RemoveListener(this);
                this.isRegistered = false;
            }
        }

        public void OnUnityAdsReady(string placementId)
        {

        }

        public void OnUnityAdsDidError(string message)
        {

        }

        public void OnUnityAdsDidStart(string placementId)
        {

        }

        private void finishTreasure()
        {
            BaseManager.Instance.onTreasureBoxFinished();
            // The cooldown is stamped and saved before the treasure is generated, and setDisabled
            // hides the box right away.
            SystemManager.Instance.userData.treasureBoxTime = SystemManager.Instance.currentTime;
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
            this.setDisabled(true);
            this.treasures.Clear();
            var item = SystemManager.Instance.getItemLevels();
            // The generation level is the first value from getItemLevels plus 2, and the seed is a
            // fresh draw from freeRandom; each generated entry then drops at the box with
            // PickupMode.None.
            SystemManager.table.generateTreasure(this.treasures, item.Item1 + 2, TreasureBox.TreasureType.Special, AppRandom.freeRandom.Next(), item.Item2, InventoryManager.inventory.orbDropRate);
            foreach (var data in treasures)
            {
                data.drop(transform.position, DropItem.PickupMode.None);
            }
        }

        public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
        {
            // Results for any other placement are ignored.
            if (placementId != GamePlayAdvertisement.PlacementID_RewardedVideo)
            {
                return;
            }
            if(showResult == ShowResult.Finished)
            {
                SystemManager.Instance.setExpUP();
                this.finishTreasure();
            }
            else if (showResult == ShowResult.Skipped)
            {
                SystemManager.Instance.setExpUP();
                BaseManager.Instance.onTreasureBoxFinished();
            }
            else if (showResult == ShowResult.Failed)
            {
                this.onError();
            }
        }
    }
}
