/*
 * Runs the skill purchase screen. On enable it works out each child button's owned level from the
 * user's skills, then tints and prices every button; clicking a button selects it and shows its
 * text. Purchase opens a yes/no box and disables all buttons. Confirming re-checks the coins,
 * grants the skill, charges the coins, saves, refreshes every button and may award the all-items
 * achievement. Pad focus goes through helper, which is ticked each frame, and the focused object
 * is saved before the box opens and restored after it closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app.gui
{
    public class GUISkillTree : Singleton<GUISkillTree>
    {
        /// <summary>
        /// Handles pad navigation and focus; Exit is its default target and Update ticks it each
        /// frame.
        /// </summary>
        private GUIPadHelper helper { get; set; } = new GUIPadHelper();

        [SerializeField]
        private Text ItemInfo;
        [SerializeField]
        private Text ItemName;
        [SerializeField]
        private Text Message;
        [SerializeField]
        private GUIMessageBox MessageBox;
        [SerializeField]
        private Button ExitButton;
        [SerializeField]
        private Button PurchaseButton;
        [SerializeField]
        private Text PriceText;

        /// <summary>
        /// Backing field for grabItem; always assign through the property so the cursor and the
        /// Purchase button stay in sync.
        /// </summary>
        private GUISkillTreeButton _grabItem;
        /// <summary>
        /// Master skill-list index of the level that Yes would buy, set in onClicked; it starts at
        /// -1 until a button is clicked.
        /// </summary>
        private int activeID { get; set; } = -1;
        /// <summary>
        /// All GUISkillTreeButton children, gathered once in Awake; buttons added later are not
        /// picked up.
        /// </summary>
        private GUISkillTreeButton[] skills { get; set; }
        /// <summary>
        /// Focus saved when the buttons are disabled for the confirm box, and restored when they
        /// are enabled again.
        /// </summary>
        private GameObject lastSelected { get; set; }

        private GUISkillTreeButton grabItem
        {
            get { return _grabItem; }
            // Deselects the old item before storing the new one, then enables Purchase only for an
            // item that is not maxed and whose next price is at most the current coins; null
            // always disables it.
            set
            {
                if( _grabItem != null) { _grabItem.setSelect(false); }
                _grabItem = value;

                if( value == null)
                {
                    PurchaseButton.interactable = false;
                }
                else if(_grabItem.isMaxLevel)
                {
                    PurchaseButton.interactable = false;
                }
                else if(_grabItem.price > Singleton<SystemManager>.Instance.userData.coins)
                {
                    PurchaseButton.interactable = false;
                }
                else
                {
                    PurchaseButton.interactable = true;
                }
                if (_grabItem != null) { _grabItem.setSelect(true); }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Must run before any OnEnable loop or setInteractable call, because those iterate
            // this array.
            skills = GetComponentsInChildren<GUISkillTreeButton>();
            // Every subscription is tied to this GameObject through AddTo, so it is disposed when
            // the object is destroyed.
            ExitButton.OnClickAsObservable().Subscribe(_ =>
            {
                Singleton<BaseManager>.Instance.onVarietyStoreExit();
            }).AddTo(gameObject);

            MessageBox.ButtonYes.OnClickAsObservable().Subscribe(_ => 
            {
                onYes();
            }).AddTo(gameObject);

            MessageBox.ButtonNo.OnClickAsObservable().Subscribe(_ =>
            {
                onNo();
            }).AddTo(gameObject);

            PurchaseButton.OnClickAsObservable().Subscribe(_ =>
            {
                onPurchase();
            }).AddTo(gameObject);

            helper.setDefault(ExitButton.gameObject);
        }

        void Start()
        {
            clearText();
        }

        /// <summary>
        /// Set false while OnEnable refreshes the buttons, so that updateSkill gives pad focus to
        /// the first affordable, unmaxed button it reaches, once.
        /// </summary>
        private bool firstSelect { get; set; }

        private void OnEnable()
        {
            // Each time the screen opens, every button's level and colour are rebuilt from the
            // saved skills and coins.
            firstSelect = false;
            foreach (var index in skills)
            {
                updateSkill(index);
            }
            firstSelect = true;
            helper.onSelect = onSelectChanged;
            PurchaseButton.interactable = false;
            helper.setSelect(null);
            grabItem = null;
            updatePriceColor();
        }

        /// <summary>
        /// Repeats the grabItem setter's checks, because the click handler can run whatever state
        /// the button is in; each failed check only logs and returns.
        /// </summary>
        void onPurchase()
        {
            if (grabItem == null)
            {
                Debug.LogWarning("選択中のアイテムが見つかりません");
                return;
            }
            if (grabItem.isMaxLevel)
            {
                Debug.LogWarning("すでに最大強化済みです");
                return;
            }
            if (grabItem.price > Singleton<SystemManager>.Instance.userData.coins)
            {
                Debug.LogWarning("コイン不足です");
                return;
            }
            // Shows the price in the confirm box and disables the tree before the box appears;
            // setInteractable(false) also records the focused object.
            PriceText.text = grabItem.price.ToString();
            setInteractable(false);
            MessageBox.gameObject.SetActive(true);
            MessageBox.enableYesNo();
        }

        /// <summary>
        /// Maxed buttons stay white because their price text is "---"; the others turn red when the
        /// next level costs more than the current coins.
        /// </summary>
        void updatePriceColor()
        {
            foreach (var index in skills)
            {
                if(index.isMaxLevel)
                {
                    index.Price.color = Color.white;
                    continue;
                }
                if (index.price > Singleton<SystemManager>.Instance.userData.coins)
                {
                    index.Price.color = Color.red;
                }
                else
                {
                    index.Price.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Derives the level by counting consecutive owned skill IDs from SkillID. Example: SkillID
        /// 10 and maxLevel 3, with 10 and 11 owned but 12 not, gives level 2, and the next cost is
        /// read from entry 12.
        /// </summary>
        void updateSkill(GUISkillTreeButton s)
        {
            var userData = Singleton<SystemManager>.Instance.userData;
            // This local skills is the master skill list and hides the button array field of the
            // same name.
            var skills = MasterTable.skillList;
            var cr = Singleton<SystemManager>.Instance.Color;

            int j = 0;
            for (; j < s.maxLevel; j++)
            {
                if (!userData.hasSkill(s.SkillID + j))
                {
                    break;
                }
            }

            s.currentLevel = j;

            // A fully owned button is greyed out and returns early, so it never takes the first
            // focus.
            if(j == s.maxLevel)
            {
                s.color = cr.ButtonColorsDeactive;
                s.Image.color = Color.grey;
                return;
            }

            // A level the player cannot afford is greyed out as well, but the button stays
            // clickable.
            if (skills[s.SkillID + j].cost > userData.coins)
            {
                s.color = cr.ButtonColorsDeactive;
                s.Image.color = Color.grey;
                return;
            }

            if (!firstSelect)
            {
                helper.setSelect(s.gameObject);
                firstSelect = true;
            }

            s.color = cr.ButtonColors;
            s.Image.color = Color.white;
        }

        /// <summary>
        /// Re-checks the cost against the coins for activeID, which points at the level chosen in
        /// onClicked, before it spends anything.
        /// </summary>
        void onYes()
        {
            MessageBox.gameObject.SetActive(false);

            var userData = Singleton<SystemManager>.Instance.userData;
            var skills = MasterTable.skillList;
            if (skills[activeID].cost > userData.coins)
            {
                Debug.Log("不正な操作です");
                return;
            }
            userData.setSkill(activeID);
            userData.subCoin(skills[activeID].cost);
            Singleton<SystemManager>.Instance.userData.setSkill(activeID);
            // Saves straight after the coins are spent, before the UI is refreshed.
            Singleton<SystemManager>.Instance.requestSave(true);

            // Refreshes every button so levels, prices and tints reflect the new coin total;
            // firstSelect is already true here, so focus does not move.
            foreach (var index in this.skills)
            {
                updateSkill(index);
            }
            setInteractable(true);
            // Applies the skills only after the UI refresh, then recolours the prices and clears
            // the selection.
            Singleton<SystemManager>.Instance.applySkill();
            updatePriceColor();
            grabItem = null;

            // Awards the achievement once every non-null button has reached its max level; the
            // check is skipped once the flag is set.
            if(!Singleton<SystemManager>.Instance.achievement.checkFlag(Achievement.Flag.PurchaseAllItems))
            {
                bool flag = true;
                for(int i = 0; i < this.skills.Length; ++i)
                {
                    if( ( this.skills[i] != null ) && ( this.skills[i].isMaxLevel == false ) )
                    {
                        flag = false;
                        break;
                    }
                }
                if( flag )
                {
                    Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.PurchaseAllItems);
                }
            }
        }

        void onNo()
        {
            MessageBox.gameObject.SetActive(false);
            setInteractable(true);
        }

        /// <summary>
        /// Switches every skill button and Exit together. Disabling stores helper.lastSelected
        /// first; enabling restores it, so the two calls must come in pairs.
        /// </summary>
        void setInteractable(bool flag)
        {
            foreach(var index in skills)
            {
                index.interactable = flag;
            }
            ExitButton.interactable = flag;

            if(flag == true)
            {
                helper.setSelect(lastSelected);
            }
            else
            {
                lastSelected = helper.lastSelected;
            }
        }

        void clearText()
        {
            ItemInfo.text = "---";
            ItemName.text = "---";
            Message.text = TextManager.getText(TextManager.Category.Message, 26);
        }

        void onSelectChanged(GameObject g)
        {
            
        }

        /// <summary>
        /// The message ID depends on the button's state: maxed, not enough coins, or buyable. The
        /// item name and commentary both come from the button's MessageID.
        /// </summary>
        void updateItemInfo(GUISkillTreeButton b)
        {
            if (b.isMaxLevel)
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 27);
            }
            else if (b.price > Singleton<SystemManager>.Instance.userData.coins)
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 28);
            }
            else
            {
                Message.text = TextManager.getText(TextManager.Category.Message, 26);
            }

            ItemInfo.text = b.infomation;
            ItemName.text = b.itemName;
        }

        /// <summary>
        /// Clicking the selected button again clears the selection. Otherwise activeID becomes the
        /// master index of the next level; for example SkillID 10 at level 2 gives 12.
        /// </summary>
        public void onClicked(GUISkillTreeButton button)
        {
            if (grabItem == button)
            {
                grabItem = null;
                return;
            }
            grabItem = button;
            activeID = button.SkillID + button.currentLevel;

            updateItemInfo(button);
        }

        // Update is called once per frame
        void Update()
        {
            helper.update();
        }
    }
}
