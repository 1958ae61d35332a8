/*
 * Drives a settings screen. Each slider, toggle and dropdown pushes its value straight into the
 * SystemManager singleton and sets isUpdated, while OnEnable reads the stored configuration back
 * into the widgets and decides whether the purchase button is usable. Settings are saved only in
 * OnDisable, and only if something changed while the screen was open. Buying a non-consumable item
 * shows a confirm dialog, installs a completion callback on the purchaser, and removes it when the
 * result arrives or when the screen closes first. Other buttons reset the config, show
 * achievements, the leaderboard, a manual-link dialog and an optional button-layout panel.
 */
using CompleteProject;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UniRx;

namespace app
{
    using static SystemManager;
    
    public class GUIConfig : MonoBehaviour
    {        
        [SerializeField]
        private Slider BGMVolume;
        [SerializeField]
        private Slider SEVolume;
        [SerializeField]
        private Slider GuardArea;
        [SerializeField]
        private Toggle FPS60;
        [SerializeField]
        private Toggle HiRes;
        [SerializeField]
        private Toggle HidePad;
        [SerializeField]
        private Toggle LiteMode;
        [SerializeField]
        private Toggle CameraShakeOff;
        [SerializeField]
        private Toggle AutoAttack;
        [SerializeField]
        private Dropdown AutoAim;
        [SerializeField]
        private Dropdown GuardType;
        [SerializeField]
        private Button ResetToDefault;
        [SerializeField]
        private Button Achievement;
        [SerializeField]
        private Button Ranking;
        [SerializeField]
        private Button Manual;
        [SerializeField]
        private Button Purchase;
        [SerializeField]
        private Button ButtonLayout;
        [SerializeField]
        private GUIMessageBox PurchaseMessage;
        [SerializeField]
        private GUIMessageBox ManualMessage;
        /// <summary>
        /// Captions around the guard-area slider; the GuardType handler toggles indexes 0 to 2, so
        /// the array needs at least three entries.
        /// </summary>
        [SerializeField]
        private GameObject[] GuardAreaTexts;
        [SerializeField]
        private GUIButtonLayout Layout;
        [SerializeField]
        private InputField Name;

        /// <summary>
        /// Set by every settings handler and cleared in OnEnable; OnDisable reads it to decide
        /// whether to save, so one open-and-close cycle costs at most one save.
        /// </summary>
        public bool isUpdated { get; set; }
        /// <summary>
        /// True only between onPurchase() registering its callback and that callback or OnDisable
        /// removing it; it stops a second removal when both paths run.
        /// </summary>
        private bool isPurchaseRequested { get; set; }

        /// <summary>
        /// Subscriptions run after the first OnEnable has already filled the widgets. UniRx
        /// documents that its Slider and Toggle value streams emit the current value on
        /// subscription, so those handlers also run once here and set isUpdated. Each AddTo ties a
        /// subscription's lifetime to this GameObject.
        /// </summary>
        private void Start()
        {
            this.ResetToDefault.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    resetConfig();
                })
                .AddTo(this.gameObject);
            
            BGMVolume.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.setBGMVolume(x);
                })
                .AddTo(this.gameObject);

            SEVolume.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.setSEVolume(x);
                })
                .AddTo(this.gameObject);

            GuardArea.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    
                    Singleton<SystemManager>.Instance.setGuardArea(x);
                })
                .AddTo(this.gameObject);
                                
            FPS60.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.set60FPS(x);
                })
                .AddTo(this.gameObject);

            HidePad.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.hidePad(x);
                })
                .AddTo(this.gameObject);

            LiteMode.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.liteMode(x);
                })
                .AddTo(this.gameObject);

            CameraShakeOff.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.cameraShakeOff(x);
                })
                .AddTo(this.gameObject);

            HiRes.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.hiRes(x);
                })
                .AddTo(this.gameObject);

            AutoAim.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.autoAim(x);
                })
                .AddTo(this.gameObject);
            
            AutoAttack.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.autoAttack(x);
                })
                .AddTo(this.gameObject);
            
            GuardType.OnValueChangedAsObservable()
                .Subscribe(x =>
                {
                    isUpdated = true;
                    Singleton<SystemManager>.Instance.guardType(x);
                    // Only guard type 0 uses the area. Choosing option 0 shows the slider and its
                    // three captions; choosing 1 hides all four.
                    GuardAreaTexts[0].SetActive(x == 0);
                    GuardAreaTexts[1].SetActive(x == 0);
                    GuardAreaTexts[2].SetActive(x == 0);
                    GuardArea.gameObject.SetActive(x == 0);  
                })
                .AddTo(this.gameObject);

            this.Achievement.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    showAchievement();
                })
                .AddTo(this.gameObject);

            this.Ranking.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    showRanking();
                })
                .AddTo(this.gameObject);

            this.Manual.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    showManual();
                })
                .AddTo(this.gameObject);            

            this.Purchase.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    openPurchaseWindow();
                })
                .AddTo(this.gameObject);

            // The Yes, No and OK buttons belong to one shared dialog; the open methods and the
            // purchase callback choose which buttons are visible.
            this.PurchaseMessage.ButtonYes.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    onPurchase();
                })
                .AddTo(this.gameObject);

            this.PurchaseMessage.ButtonNo.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    this.PurchaseMessage.gameObject.SetActive(false);
                })
                .AddTo(this.gameObject);        
            
            this.PurchaseMessage.ButtonOK.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    this.PurchaseMessage.gameObject.SetActive(false);
                })
                .AddTo(this.gameObject);        
            
            this.ManualMessage.ButtonYes.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    openURL();
                })
                .AddTo(this.gameObject);

            this.ManualMessage.ButtonNo.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    this.ManualMessage.gameObject.SetActive(false);
                })
                .AddTo(this.gameObject);        
            
            this.Name.OnValueChangedAsObservable()
                .Where(x => x != Singleton<SystemManager>.Instance.userName)
                .Subscribe(x =>
                {
                    changeName(x);
                })
                .AddTo(this.gameObject);

            // ButtonLayout is optional, so this is the only subscription with a null check; the
            // panel it opens is closed by code outside this class.
            if(this.ButtonLayout != null)
            {
                this.ButtonLayout.OnClickAsObservable()
                    .Subscribe(_ =>
                    {
                        this.Layout.gameObject.SetActive(true);
                    });
            }            
        }

        void changeName(string name)
        {
            Singleton<SystemManager>.Instance.changeName(name);
        }

        /// <summary>
        /// The dialog opens with Yes and No. If the purchaser knows the product, the Yes label
        /// becomes message 116 with its "[p]" placeholder replaced by the store's localized price;
        /// otherwise the label keeps the prefab text.
        /// </summary>
        void openPurchaseWindow()
        {
            PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 115);
            PurchaseMessage.gameObject.SetActive(true);
            PurchaseMessage.enableYesNo();
            
            var product = Singleton<SystemManager>.Instance.purchaser.GetProductInfo();
            if(product != null)
                PurchaseMessage.ButtonYes.GetComponentInChildren<Text>().text = TextManager.getText(TextManager.Category.Message, 116).Replace("[p]", product.metadata.localizedPriceString);
        }

        /// <summary>
        /// Completion callback from the purchaser, named like the Yes handler but told apart by its
        /// parameters. Success adds the Purchased flag, saves the scenario data at once and
        /// disables the buy button. Failure maps four known reasons to messages 120 to 123; any
        /// other reason shows message 119 with the enum name on a new line.
        /// </summary>
        void onPurchase(bool flag, PurchaseFailureReason reason)
        {
            if(flag)
            {
                Singleton<SystemManager>.Instance.scenario.addSenario(Scenario.ScenarioFlag.Purchased);
                Singleton<SystemManager>.Instance.requestSave(isImmediate:true, option:AppSaveData.SaveOption.Scenario);
                PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 118);
                Purchase.interactable = false;
            }
            else
            {
                switch (reason)
                {
                    case PurchaseFailureReason.UserCancelled:
                        PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 120);
                        break;
                    case PurchaseFailureReason.ProductUnavailable:
                        PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 121);
                        break;
                    case PurchaseFailureReason.SignatureInvalid:
                        PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 122);
                        break;
                    case PurchaseFailureReason.PaymentDeclined:
                        PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 123);
                        break;
                    default:
                        PurchaseMessage.text = TextManager.getText(TextManager.Category.Message, 119) + '\n' + reason;
                        break;
                }
            }

            // Whatever the result, the dialog switches to a single OK button, which only closes
            // it.
            PurchaseMessage.enableOK();

            // Removes this callback so a later purchase started elsewhere does not update this
            // screen.
            if(isPurchaseRequested)
            {
                isPurchaseRequested = false;
                Singleton<SystemManager>.Instance.purchaser.onPurchaseFinished -= onPurchase;
            }            
        }

        /// <summary>
        /// Hides the dialog buttons so the user cannot confirm twice while the store works. The
        /// callback is assigned with "=", replacing any handler already on the purchaser, and it
        /// must be in place before BuyNonConsumable starts, in case the result arrives before that
        /// call returns.
        /// </summary>
        void onPurchase()
        {
            PurchaseMessage.hideButtons();
            isPurchaseRequested = true;
            Singleton<SystemManager>.Instance.purchaser.onPurchaseFinished = onPurchase;
            Singleton<SystemManager>.Instance.purchaser.BuyNonConsumable();
        }

        void showAchievement()
        {
            Social.ShowAchievementsUI();
        }

        void showRanking()
        {
            Singleton<SystemManager>.Instance.showLeaderboard();  
        }

        void showManual()
        {
            this.ManualMessage.gameObject.SetActive(true);
            this.ManualMessage.enableYesNo();
        }

        /// <summary>
        /// The Japanese manual opens for the ja language and the US English manual for every other
        /// language; the dialog then closes.
        /// </summary>
        void openURL()
        {
            if(TextManager.language == TextManager.Language.ja)
                Application.OpenURL("http://manual.example/curseddungeons/manual/ja-jp/");
            else
                Application.OpenURL("http://manual.example/curseddungeons/manual/us-en/");


            this.ManualMessage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the stored configuration first, then copies it into the widgets; the widget
        /// handlers then send the default values back and set isUpdated, so the reset is saved on
        /// close.
        /// </summary>
        void resetConfig()
        {
            Singleton<SystemManager>.Instance.resetConfig();
            applySetting();
        }

        /// <summary>
        /// Copies the singleton's configuration into every widget. After Start has subscribed, each
        /// value that differs from the widget fires its handler, which writes the same value back
        /// to SystemManager and sets isUpdated.
        /// </summary>
        void applySetting()
        {
            var config = Singleton<SystemManager>.Instance.configuration;
            BGMVolume.value = config.bgmVolume;
            SEVolume.value = config.seVolume;
            GuardArea.value = config.guradArea;
            // The 60 FPS toggle reads the flag named Default, while set60FPS writes it from the
            // toggle.
            FPS60.isOn = config.isFlag(Configuration.Flag.Default);
            HidePad.isOn = config.isFlag(Configuration.Flag.HidePad);
            HiRes.isOn = config.isFlag(Configuration.Flag.HiRes);
            CameraShakeOff.isOn = config.isFlag(Configuration.Flag.DisableCameraShake);
            AutoAim.value = config.autoAim;
            GuardType.value = config.guardType;
            LiteMode.isOn = config.isFlag(Configuration.Flag.LiteMode);
            AutoAttack.isOn = config.isFlag(Configuration.Flag.AutoAttack);
        }        

        /// <summary>
        /// Clears isUpdated before applySetting. On later openings, widget values that differ from
        /// the widgets' state fire their handlers and set the flag again.
        /// </summary>
        private void OnEnable() 
        {
            isUpdated = false;
            
            applySetting();
            Name.text = Singleton<SystemManager>.Instance.userName;

            // Checked in order: store not initialized, Purchased flag already set, product
            // missing, then receipt present. Only when all four checks pass does the buy button
            // become usable.
            if(!Singleton<SystemManager>.Instance.purchaser.IsInitialized())
            {
                Purchase.interactable = false;
                Debug.LogWarning("ストアが初期化されていません");
            }                
            else if(Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.Purchased))
            {
                Purchase.interactable = false;
                Debug.LogWarning("すでに購入済みです");
            }                
            else
            {
                var product = Singleton<SystemManager>.Instance.purchaser.GetProductInfo();
                if(product == null)
                {
                    Purchase.interactable = false;
                    Debug.LogWarning("商品が見つかりません");
                }
                else if(product.hasReceipt)
                {
                    Purchase.interactable = false;
                    Singleton<SystemManager>.Instance.scenario.addSenario(Scenario.ScenarioFlag.Purchased);
                    Debug.LogWarning("レシートがあるにもかかわらず,フラグが立っていませんでした");
                }  
                else
                {
                    Purchase.interactable = true;
                    Debug.LogWarning("購入可能です");
                }
            }

            // Overwrites the prefab labels with localized text, so AutoAim needs at least three
            // options and GuardType at least two.
            AutoAim.options[0].text = TextManager.getText(TextManager.Category.Message, 127);
            AutoAim.options[1].text = TextManager.getText(TextManager.Category.Message, 128);
            AutoAim.options[2].text = TextManager.getText(TextManager.Category.Message, 129);
            // Editing option text does not redraw the caption, so the caption is copied from the
            // option now selected.
            AutoAim.captionText.text = AutoAim.options[AutoAim.value].text;

            GuardType.options[0].text = TextManager.getText(TextManager.Category.Message, 135);
            GuardType.options[1].text = TextManager.getText(TextManager.Category.Message, 136);
            GuardType.captionText.text = GuardType.options[GuardType.value].text;
        }       
        
        /// <summary>
        /// Saves only when a setting changed. The instance is checked for null before each use, and
        /// the purchase callback is removed if the screen closes while a purchase is still pending.
        /// </summary>
        private void OnDisable() 
        {
            if(Singleton<SystemManager>.Instance != null && isUpdated)
            {
                Singleton<SystemManager>.Instance.saveConfigValue();
            }

            if(isPurchaseRequested)
            {
                isPurchaseRequested = false;
                if(Singleton<SystemManager>.Instance != null && Singleton<SystemManager>.Instance.purchaser != null)
                {
                    Singleton<SystemManager>.Instance.purchaser.onPurchaseFinished -= onPurchase;
                }                
            }
        }
    }    
}
