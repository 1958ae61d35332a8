/*
 * Runs the skin shop screen. Each child GUICustomizeElement reports clicks to onClicked, which
 * sets grabItem, and grabItem's setter drives the purchase button, its label and the info texts.
 * Pressing purchase either equips an owned skin at once or opens a yes/no box. onYes then spends
 * OldCoin, records the skin, saves and refreshes every element. activeID carries the clicked
 * element's id from onClicked to onYes. Affordability is checked against
 * GameManager.inventory.oldCoin in the setter, in onPurchase, in onYes and in both refresh
 * methods.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using app.manager;
using UniRx;
using UnityEngine.Events;

using static app.TextManager;

namespace app.gui
{
    public class GUICustomizeShop : Singleton<GUICustomizeShop>
    {
        [SerializeField]
        private Text ItemInfo;

        [SerializeField]
        private Text Message;

        [SerializeField]
        private GUIMessageBox MessageBox;

        [SerializeField]
        private Button ExitButton;

        [SerializeField]
        private Button PurchaseButton;

        [SerializeField]
        private Text PurchaseButtonText;

        [SerializeField]
        private Text PriceText;

        /// <summary>
        /// Id of the last clicked element. It starts at -1 and is not reset when the selection is
        /// cleared.
        /// </summary>
        int activeID { get; set; } = -1;

        GUICustomizeElement _grabItem = null;
        /// <summary>
        /// The setter first unmarks the previous element, then picks one of four states, and
        /// finally marks the new one, so at most one element shows as selected.
        /// </summary>
        GUICustomizeElement grabItem
        {
            get
            {
                return _grabItem;
            }
            set
            {
                if (_grabItem != null)
                {
                    _grabItem.setSelect(false);
                }
                _grabItem = value;

                // With no selection, purchase is disabled and both texts go back to their
                // placeholders.
                if (value == null)
                {
                    PurchaseButton.interactable = false;
                    clearText();
                    ItemInfo.text = string.Empty;
                }
                else if (value.isOwned)
                {
                    // An owned skin keeps the button enabled under the System2 entry 55 label, and
                    // pressing it equips the skin instead of buying it.
                    PurchaseButton.interactable = true;
                    PurchaseButtonText.text = getText(Category.System2, 55);
                    ItemInfo.text = getText(Category.Message, 146);
                    Message.text = getText(Category.Message, 144);
                }
                else if (_grabItem.price > GameManager.inventory.oldCoin)
                {
                    // For example, a price of 300 with 200 OldCoin lands here, so the button is
                    // disabled and Message shows entry 151.
                    PurchaseButton.interactable = false;
                    PurchaseButtonText.text = getText(Category.System2, 54);
                    ItemInfo.text = getText(Category.Message, 147);
                    Message.text = getText(Category.Message, 151);
                }
                else
                {
                    // The skin is affordable and not owned, so buying is allowed.
                    PurchaseButton.interactable = true;
                    PurchaseButtonText.text = getText(Category.System2, 54);
                    ItemInfo.text = getText(Category.Message, 147);
                    Message.text = getText(Category.Message, 144);
                }

                if(_grabItem != null)
                {
                    _grabItem.setSelect(true);
                }

            }
        }

        GUICustomizeElement[] elements { get; set; }

        GameObject lastSelected { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // Collected once here. The equip marks and all refreshes rely on this array and its
            // order.
            this.elements = GetComponentsInChildren<GUICustomizeElement>();
            // Each subscription is tied to this GameObject with AddTo, so it ends when the object
            // is destroyed.
            ExitButton.OnClickAsObservable().Subscribe(_ =>
            {
                BaseManager.Instance.onCustomizeShopExit();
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
        }

        // Start is called before the first frame update
        void Start()
        {
            clearText();
        }

        bool firstSelect { get; set; }

        void OnEnable()
        {
            firstSelect = false;

            firstSelect = true;
            // Every time the screen is shown, the selection is dropped. Price tints and equip
            // marks are then recomputed from current coins and userData.
            PurchaseButton.interactable = false;
            grabItem = null;
            updatePriceColor();
            updateEquip();
        }

        void onPurchase()
        {
            if (grabItem == null)
            {
                Debug.LogWarning("選択中のアイテムが見つかりません");
                return;
            }

            // An owned skin is equipped by writing the element id to skinIndex. No coins change
            // and no dialog opens.
            if (grabItem.isOwned)
            {
                SystemManager.Instance.userData.skinIndex = grabItem.id;
                updateEquip();
                return;
            }

            // Second coin check, in case the purchase is triggered while the item is unaffordable.
            if (grabItem.price > GameManager.inventory.oldCoin)
            {
                Debug.LogWarning("コイン不足です");
                return;
            }

            PriceText.text = grabItem.price.ToString();
            // Elements and the exit button stay disabled until onYes or onNo enables them again.
            setInteractable(false);
            MessageBox.gameObject.SetActive(true);
            MessageBox.enableYesNo();
        }

        /// <summary>
        /// Tints an element's price text and image grey only when it is unowned and its price
        /// exceeds the current OldCoin. It then refreshes the element's price text.
        /// </summary>
        void updatePriceColor()
        {
            foreach (var e in elements)
            {
                if (e.isOwned)
                {
                    e.Price.color = Color.white;
                    e.Image.color = Color.white;
                }
                else if (e.price > GameManager.inventory.oldCoin)
                {
                    e.Price.color = Color.grey;
                    e.Image.color = Color.grey;
                }
                else
                {
                    e.Price.color = Color.white;
                    e.Image.color = Color.white;
                }

                e.updatePriceText();
            }
        }

        /// <summary>
        /// Uses the same three cases as updatePriceColor, but sets the element's button color set
        /// from SystemManager's color table along with the image tint.
        /// </summary>
        void updateElement(GUICustomizeElement s)
        {
            var inventory = GameManager.inventory;
            var list = MasterTable.skillList;
            var ct = SystemManager.Instance.Color;

            if (s.isOwned)
            {
                s.color = ct.ButtonColors;
                s.Image.color = Color.white;
            }
            else if (s.price > inventory.oldCoin)
            {
                s.color = ct.ButtonColorsDeactive;
                s.Image.color = Color.grey;

            }
            else
            {
                s.color = ct.ButtonColors;
                s.Image.color = Color.white;
            }
        }

        /// <summary>
        /// Marks the element whose position in elements equals skinIndex and unmarks all the
        /// others.
        /// </summary>
        void updateEquip()
        {
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].setEquip(i == SystemManager.Instance.userData.skinIndex);
            }
        }

        void onYes()
        {
            MessageBox.gameObject.SetActive(false);

            var inventory = GameManager.inventory;
            var userData = SystemManager.Instance.userData;
            // The price is read from the master table by activeID rather than from the element,
            // and coins are checked again before spending.
            var price = MasterTable.customizePrice[activeID];

            if (price > inventory.oldCoin)
            {
                Debug.Log("不正な操作です");
                return;
            }

            // Spending is done by adding a negative amount. The skin is then recorded and a save
            // is requested.
            inventory.addMaterial(Inventory.Material.OldCoin, -(int)price);
            userData.addCustomize(activeID);
            SystemManager.Instance.requestSave(true, AppSaveData.SaveOption.Normal);

            foreach (var e in elements)
            {
                updateElement(e);
            }

            // Controls are enabled again before grabItem is cleared. Clearing it also disables the
            // purchase button and resets the texts.
            setInteractable(true);
            updatePriceColor();

            grabItem = null;
        }

        /// <summary>
        /// Cancelling only closes the box and restores the controls. The selection and activeID
        /// stay as they were.
        /// </summary>
        void onNo()
        {
            MessageBox.gameObject.SetActive(false);
            setInteractable(true);
        }

        void setInteractable(bool flag)
        {
            foreach (var e in elements)
            {
                e.interactable = flag;
            }

            ExitButton.interactable = flag;
        }

        void clearText()
        {
            ItemInfo.text = "---";
            Message.text = getText(Category.Message, 145);
        }

        void updateItemInfo(GUICustomizeElement b)
        {
        }

        /// <summary>
        /// Clicking the already selected element clears the selection. Otherwise the element
        /// becomes grabItem and its id is stored for onYes.
        /// </summary>
        public void onClicked(GUICustomizeElement button)
        {
            if (grabItem == button)
            {
                grabItem = null;
                return;
            }

            grabItem = button;
            activeID = button.id;
            updateItemInfo(button);
        }
    }
}
