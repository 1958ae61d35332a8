/*
 * Drives the pet-shop window, where the player finds a new pet by spending five old coins or
 * watching a rewarded ad, names it, buys it and can then add it to the farm. Awake wires buttons
 * and per-frame value observers that gate which controls are usable. A shared interactTimer, reset
 * to 20 after every search, purchase or enable and counted down in Update, locks the shop until it
 * reaches zero. The pending pet lives in FarmController.newPet. Its search seed is kept in
 * userData.farmSearchSeed so OnEnable can rebuild the same pet. The window also shows farm
 * occupancy and buys farm levels with coins.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using UniRx;
using System;
using UnityEngine.Advertisements;

namespace app
{
    /// <summary>
    /// Also implements the Unity Ads listener so a finished or skipped rewarded video leads to a
    /// search.
    /// </summary>
    public class GUIPetShop : MonoBehaviour, IUnityAdsListener
    {
        [SerializeField] Image PetImage;
        [SerializeField] Text Input;
        [SerializeField] InputField Field;
        [SerializeField] Text Message;
        [SerializeField] GameObject WindowElement;
        [SerializeField] Button Purchase;
        [SerializeField] Button SearchCoin;
        [SerializeField] Button SearchAdvertisement;
        [SerializeField] Text SearchAdvertisementText;
        [SerializeField] GUIPetSkillButton ButtonA;
        [SerializeField] GUIPetSkillButton ButtonB;
        [SerializeField] GUIMessageBox JoinMessageBox;
        [SerializeField] Text FarmCapacityText;
        [SerializeField] Text FarmCapacityPrice;
        [SerializeField] Button FarmCapacityButton;
        [SerializeField] GUIMessageBox MBoxError;
        /// <summary>
        /// Cooldown compared with SystemManager.currentTime minus the last ad-search time. For
        /// example, an ad search recorded at 1000 keeps the ad button hidden until currentTime
        /// reaches 1600.
        /// </summary>
        const float UpdateTime = 600f;

        bool interactableSearchCoin { get; set; }
        bool interactableSearchAdvertisement { get; set; }
        bool interactablePurchase { get; set; }
        bool isRegistered { get; set; }
        /// <summary>
        /// Starts at 1 so the shop stays locked briefly after creation. It is then set to 20 by
        /// searches, purchases and OnEnable, and decremented in Update.
        /// </summary>
        float interactTimer { get; set; } = 1f;
        bool capacityButtonInteractable { get; set; }
        /// <summary>
        /// Only counted down in Update. The capacity button is interactable only once this is at or
        /// below zero.
        /// </summary>
        float capacityButtonDisableTimer { get; set; }

        PetData.Work currentPet { get; set; }
        /// <summary>
        /// Every subscription is tied to this GameObject with AddTo, so it is disposed when the
        /// object is destroyed. ObserveEveryValueChanged polls its selector each frame and fires
        /// only when the result changes.
        /// </summary>
        private void Awake()
        {
            //購入ボタン／制限なし
            Purchase.OnClickAsObservable().Subscribe(_ =>
            {
                onPurchase();
            }).AddTo(this.gameObject);

            //捜索ボタン
            SearchCoin.OnClickAsObservable().Subscribe(_ =>
            {
                onSearchCoin();
            }).AddTo(this.gameObject);

            SearchAdvertisement.OnClickAsObservable().Subscribe(_ =>
            {
                onSearchAdvertisement();
            }).AddTo(this.gameObject);



            // Searching with coins costs five old coins (see onSearchCoin), so the button needs at
            // least five and an open shop. CombineLatest yields both latest values as x[0] and
            // x[1].
            var observeCoin = Singleton<InventoryManager>.Instance.ObserveEveryValueChanged(i => i.getInventory().oldCoin >= 5);
            var observeEnableShop = this.ObserveEveryValueChanged(t => t.isShopEnabled());
            Observable
                .CombineLatest(observeCoin, observeEnableShop)
                .Subscribe(x =>
                {
                    SearchCoin.interactable = x[0] && x[1];
                })
                .AddTo(this.gameObject);

            //制能状態／ボタンは全て同じ制能状態にしておく
        
            this.ObserveEveryValueChanged(t => t.isShopEnabled())
                .Subscribe(x =>
                {
                    Purchase.interactable = x;
                    // isAdvertisementPlayEnabled returns true, so the ad button follows the shop
                    // state here. Its visibility is controlled separately by the cooldown observer
                    // below.
                    SearchAdvertisement.interactable = x && isAdvertisementPlayEnabled();
                    Field.interactable = x;
                })
                .AddTo(this.gameObject);

            Singleton<SystemManager>.Instance.ObserveEveryValueChanged(i => i.currentTime - i.userData.farmSearchAdvertisementTime >= UpdateTime)
                .Subscribe(x =>
                {
                    SearchAdvertisement.gameObject.SetActive(x);
                })
                .AddTo(this.gameObject);

            // The occupancy text depends on both the pet count and the capacity, so each change
            // re-renders it.
            Singleton<SystemManager>.Instance.ObserveEveryValueChanged((s) => s.petData.works.Count)
                .Subscribe(_ =>
                {
                    updateFarmCapacityText();
                })
                .AddTo(this.gameObject);

            Singleton<SystemManager>.Instance.ObserveEveryValueChanged((s) => s.userData.farmCapacity)
                .Subscribe(_ =>
                {
                    updateFarmCapacityText();
                })
                .AddTo(this.gameObject);


            var level = Singleton<SystemManager>.Instance.ObserveEveryValueChanged((s) => s.userData.farmLevel);
            var observeCoin2 = Singleton<SystemManager>.Instance.ObserveEveryValueChanged(i => i.userData.coins);
        
            // Re-evaluates the level-up price and affordability whenever the farm level or coin
            // count changes.
            Observable
                .CombineLatest(level, observeCoin2)
                .Subscribe(x =>
                {
                    updateCapacityButton(x[0], x[1]);
                })
                .AddTo(this.gameObject);
            this.ObserveEveryValueChanged(x => x.capacityButtonDisableTimer <= 0 && x.capacityButtonInteractable)
                    .Subscribe(x =>
                    {
                        FarmCapacityButton.interactable = x;
                    })
                    .AddTo(this.gameObject);

            FarmCapacityButton.OnClickAsObservable()
               .Subscribe(_ =>
               {
                   updateFarmCapacity();
               })
               .AddTo(this.gameObject);
        
            //承諾ボタン
            JoinMessageBox.ButtonYes.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    onJoin();
                }).AddTo(this.gameObject);
            JoinMessageBox.ButtonNo.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    JoinMessageBox.gameObject.SetActive(false);
                }).AddTo(this.gameObject);
        }


        bool isAdvertisementPlayEnabled()
        {
            return true;
        }


        void onJoin()
        {
            JoinMessageBox.gameObject.SetActive(false);
            Singleton<FarmController>.Instance.take(currentPet);
        }

        /// <summary>
        /// Levels run up to 8. farmLevelupPrice is indexed by the current level, so levels 0 to 7
        /// read entries 0 to 7. Nothing is charged when the level is capped or coins are short. On
        /// success, coins are deducted, the level rises and a save is requested.
        /// </summary>
        void updateFarmCapacity()
        {
            int level = Singleton<SystemManager>.Instance.userData.farmLevel;
            if (level >= 8)
            {
                return;
            }

            int coin = MasterTable.farmLevelupPrice[level];
            if (coin > Singleton<SystemManager>.Instance.userData.coins)
            {
                return;
            }

            Singleton<SystemManager>.Instance.userData.subCoin((uint)coin);
            Singleton<SystemManager>.Instance.userData.farmLevel++;
            Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
        }

        void updateFarmCapacityText()
        {
            // Renders as pet count over capacity, e.g. "3/5".
            FarmCapacityText.text = Singleton<SystemManager>.Instance.petData.works.Count.ToString() + "/" + Singleton<SystemManager>.Instance.userData.farmCapacity;
        }

        /// <summary>
        /// At level 8 or above the button is hidden entirely. Otherwise the next price is shown,
        /// and the button is marked usable only if coin covers it. For example, a price of 300 with
        /// 250 coins gives false.
        /// </summary>
        void updateCapacityButton(int level, int coin)
        {
            if (level >= 8)
            {
                FarmCapacityButton.gameObject.SetActive(false);
                return;
            }
            int nextPrice = MasterTable.farmLevelupPrice[level];
            FarmCapacityPrice.text = nextPrice.ToString();

            if (nextPrice > coin)
            {
                capacityButtonInteractable = false;
                return;
            }
            capacityButtonInteractable = true;
        }

        bool isShopEnabled()
        {
            // The shop is open only after the lock timer has run out and while the farm is not
            // full.
            return interactTimer <= 0 && !Singleton<SystemManager>.Instance.petData.isFull;
        }

        void onSearchAdvertisement()
        {
            Debug.LogWarning("观看搜寻宠物的激励视频=========");
            SystemManager.ShowRewardVideo("SearchPet");
        }
        /// <summary>
        /// Stamps the ad-search time, which hides the ad button for UpdateTime through the cooldown
        /// observer, then searches with a fresh random seed.
        /// </summary>
        public void SearchPet()
        {
            Debug.LogWarning("获得搜寻宠物的奖励=========");
            Singleton<SystemManager>.Instance.userData.farmSearchAdvertisementTime = Singleton<SystemManager>.Instance.currentTime;
            onSearch(AppRandom.freeRandom.Next());
        }

        void onSearchCoin()
        {
            manager.GameManager.inventory.addMaterial(Inventory.Material.OldCoin, -5);
            onSearch(AppRandom.freeRandom.Next());
        }

        bool reqNewPetLabel { get; set; }

        /// <summary>
        /// FarmController performs the search with the given seed and leaves the result in newPet.
        /// The window is then rebuilt and the shop locked for 20.
        /// </summary>
        void onSearch(int seed)
        {
            Singleton<FarmController>.Instance.search(seed);
            setupWindow(Singleton<FarmController>.Instance.newPet);

            interactTimer = 20f;
        }

        void setupWindow(PetData.Work pet)
        {
            WindowElement.gameObject.SetActive(true);

            int index = (int)pet.category;
            // Guards the sprite lookup. A category beyond the image list leaves the previous
            // sprite in place.
            if (index < Singleton<FarmController>.Instance.EnemyImages.Count)
            {
                PetImage.sprite = Singleton<FarmController>.Instance.EnemyImages[index];
            }

            // The name fields are filled on the next Update rather than here.
            reqNewPetLabel = true;


            // GUIPetSkillButton.setup ignores PetSkills.None, so a missing skill leaves that
            // button unchanged.
            ButtonA.setup(pet, pet.getSkill(0));
            ButtonB.setup(pet, pet.getSkill(1));
        }

        void onPurchase()
        {

            // An empty name field falls back to a text-table entry chosen by category plus 2.
            if (Singleton<FarmController>.Instance.newPet != null)
            {
                if (string.IsNullOrEmpty(Field.text))
                {
                    Singleton<FarmController>.Instance.newPet.name = TextManager.getText(TextManager.Category.Monster, (int)Singleton<FarmController>.Instance.newPet.category + 2);
                }
                else
                {
                    Singleton<FarmController>.Instance.newPet.name = Field.text;
                }

            }

            // Captured before purchase so onJoin can hand this same pet to FarmController.take.
            currentPet = Singleton<FarmController>.Instance.newPet;

            // Clearing the seed to -1 stops OnEnable from rebuilding this pet on the next open.
            Singleton<SystemManager>.Instance.userData.farmSearchSeed = -1;

            // A successful purchase swaps the shop panel for the join yes/no box. A failed one
            // leaves the panel open. The lock is reset either way.
            if (Singleton<FarmController>.Instance.purchase())
            {
                //購入OK
                WindowElement.gameObject.SetActive(false);

                JoinMessageBox.gameObject.SetActive(true);

                JoinMessageBox.enableYesNo();
            }
            interactTimer = 20f;

        }


        /// <summary>
        /// Unregisters from Advertisement only when the registered flag is set.
        /// </summary>
        private void OnDestroy()
        {
            if (isRegistered)
            {
                Advertisement.RemoveListener(this);
                isRegistered = false;
            }
        }
        private void OnEnable()
        {
            if (Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.Purchased))
            {
                SearchAdvertisementText.text = TextManager.getText(TextManager.Category.System2, 68);
            }
            else
            {
                SearchAdvertisementText.text = TextManager.getText(TextManager.Category.System2, 69);
            }

            // With no pending pet but a saved seed, the search is replayed with that seed to
            // rebuild the pet. Without a seed the pet panel is hidden. An existing pending pet is
            // simply redisplayed.
            if (Singleton<FarmController>.Instance.newPet == null)
            {
                //依然捜をする途中
                if (Singleton<SystemManager>.Instance.userData.farmSearchSeed != -1)
                {
                    //捜をする途中だと新しいペットの種類を再抽出する
                    onSearch(Singleton<SystemManager>.Instance.userData.farmSearchSeed);
                    if (Singleton<FarmController>.Instance.newPet == null)
                    {
                        WindowElement.gameObject.SetActive(false);
                    }
                    else
                    {
                        setupWindow(Singleton<FarmController>.Instance.newPet);
                    }
                }
                else
                {
                    WindowElement.gameObject.SetActive(false);
                }

            }
            else
            {
                setupWindow(Singleton<FarmController>.Instance.newPet);
            }


            interactTimer = 20f;

        }


        private void Update()
        {
            // Applies the deferred name request once, copying the pending pet's name into both the
            // label and the input field.
            if (reqNewPetLabel)
            {
                if (Singleton<FarmController>.Instance.newPet != null)
                {
                    Input.text = Singleton<FarmController>.Instance.newPet.name;
                    Field.text = Singleton<FarmController>.Instance.newPet.name;
                }
                reqNewPetLabel = false;
            }


            if (interactTimer > 0)
            {
                // Both timers use the Field delta time from DeltaTimeController rather than
                // Unity's frame time.
                interactTimer -= app.manager.DeltaTimeController.getDeltaTime(app.manager.DeltaTimeController.Type.Field);
            }
            if (capacityButtonDisableTimer > 0)
            {
                capacityButtonDisableTimer -= app.manager.DeltaTimeController.getDeltaTime(app.manager.DeltaTimeController.Type.Field);
            }
            // The message is chosen each frame: a full farm takes priority, then whether a pet is
            // pending.
            if (Singleton<SystemManager>.Instance.petData.isFull)
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 157);
            }
            else
            {
                if (Singleton<FarmController>.Instance.newPet != null)
                {
                    Message.text = TextManager.getText(TextManager.Category.Message, 155);
                }
                else
                {
                    Message.text = TextManager.getText(TextManager.Category.Message, 156);
                }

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

        void onError()
        {
            MBoxError.gameObject.SetActive(true);
            MBoxError.enableOK();
        }


        public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
        {
            // Ignores every placement except the rewarded video. Failure opens the error box,
            // while skipped and finished both grant the exp bonus and run a search with a new
            // random seed.
            if (placementId != GamePlayAdvertisement.PlacementID_RewardedVideo) return;
            switch (showResult)
            {
                case ShowResult.Failed:
                    // The ad did not finish due to an error.
                    onError();
                    break;
                case ShowResult.Skipped:

                    Singleton<SystemManager>.Instance.setExpUP();
                    onSearch(AppRandom.freeRandom.Next());

                    break;
                case ShowResult.Finished:
                    Singleton<SystemManager>.Instance.setExpUP();
                    onSearch(AppRandom.freeRandom.Next());
                    break;
            }
        }
    }
}
