/*
 * Lets the player pick favorite items from the inventory, up to skillData.favoriteNum. Start
 * builds one GuiItem per inventory item and routes their clicks to onClicked. onClicked toggles
 * membership in favorite and updates the remaining-count text. GUIPadHelper handles pad selection
 * and scrolling, and calls onSelect to show the selected item's detail. The exit button or cancel
 * input opens a yes/no box that disables every listed button while it is shown. Update switches
 * cancel between opening and closing that box.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

using System.Collections.Generic;
using static app.TextManager;

namespace app.gui
{
   public class GUIFavorite : MonoBehaviour
    {
        [SerializeField]
        private Transform ScrollViewContent;

        [SerializeField]
        private RectTransform ScrollView;

        [SerializeField]
        private GuiItem ItemPrefab;

        [SerializeField]
        private ColorResource ColorResource;

        [SerializeField]
        private Button ExitButton;

        [SerializeField]
        private Text Rest;

        [SerializeField]
        private Text ItemText;
        [SerializeField]
        private GUIMessageBox MessageBox;

        /// <summary>
        /// favorite holds the picked items in click order, while items and buttons hold every entry
        /// built in Start.
        /// </summary>
        List<GuiItem> favorite { get; set; } = new List<GuiItem>();
        List<GuiItem> items { get; set; } = new List<GuiItem>();
        List<Button> buttons { get; set; } = new List<Button>();

        private GUIPadHelper helper { get; set; } = new GUIPadHelper();

        /// <summary>
        /// Number of free slots. For example, favoriteNum 5 with 2 items picked gives 3.
        /// </summary>
        private int lastNum
        {
            get
            {
                return SystemManager.Instance.skillData.favoriteNum - favorite.Count;
            }
        }

        void setText()
        {
            Rest.text = AppString.build("残り")
                .Append(lastNum)
                .Append("個").ToString();
        }

        private void Start()
        {
            foreach (var e in app.manager.GameManager.inventory.items)
            {
                var i = Instantiate(ItemPrefab, ScrollViewContent);
                var b = i.GetComponent<Button>();
                b.colors = ColorResource.ButtonColors;
                buttons.Add(b);
                // Passes onClicked as the click callback for this entry.
                i.initialize(InventoryManager.Instance.Resource, e, onClicked);
                items.Add(i);
            }

            ExitButton.colors = ColorResource.ButtonColors;
            // The exit button is the default pad target. The first item is selected instead when
            // the inventory is not empty.
            helper.setDefault(ExitButton.gameObject);

            if (items.Count > 0)
            {
                helper.setSelect(items[0].gameObject);
            }

            helper.addScrollView(ScrollViewContent, ScrollView);
            setText();
            helper.onSelect = onSelect;

            ExitButton.OnClickAsObservable().Subscribe(_ =>
            {
                dispMessageBox();
        });

            MessageBox.enableYesNo();
            MessageBox.ButtonYes.OnClickAsObservable().Subscribe(_ =>
            {
                onExit();
            }).AddTo(gameObject);

            MessageBox.ButtonNo.OnClickAsObservable().Subscribe(_ =>
            {
                hideMessageBox();
            }).AddTo(gameObject);
            // Added last so the exit button is disabled and enabled together with the item
            // buttons.
            buttons.Add(ExitButton);
        }

        void dispMessageBox()
        {
            // The wording depends on whether slots remain. For example, with 3 free slots the
            // prompt includes the count 3.
            if (lastNum <= 0)
            {
                MessageBox.text = "お気に入り画面を\n終了します\nよろしいですか？";
            }
            else
            {
                MessageBox.text = AppString.build("残り").Append(lastNum).Append("個登録可能です\n終了しても\nよろしいですか？").ToString();
            }

            MessageBox.gameObject.SetActive(true);
            // enableYesNo is called again at the end of the next frame, after the box has been
            // activated.
            Observable.NextFrame((FrameCountType.EndOfFrame)).Subscribe(_ =>
            {
                MessageBox.enableYesNo();
            }).AddTo(gameObject);

            // ボタン制御
            foreach (var b in buttons)
            {
                b.interactable = false;
            }
        }

        void hideMessageBox()
        {
            MessageBox.gameObject.SetActive(false);
            foreach (var b in buttons)
            {
                b.interactable = true;
            }
        }

        public void onExit()
        {
        }

        private void onSelect(GameObject g)
        {
            // A selection without a GuiItem, such as the exit button, leaves the detail text
            // unchanged.
            var i = g.GetComponent<GuiItem>();
            if (i == null)
            {
                return;
            }

            if (i.data == null)
            {
                ItemText.text = string.Empty;
            }
            else
            {
                ItemText.text = i.data.detail;
            }
        }

        private void onClicked(GuiItem item)
        {
            // お気に入りに該当するアイテムがすでにある場合
            foreach (var f in favorite)
            {
                // A second click on a picked item removes it. Returning right after Remove keeps
                // the foreach from going on over the changed list.
                if (f == item)
                {
                    item.setCursor(false, 0);
                    favorite.Remove(f);
                    setText();
                    return;
                }
            }

            // お気に入り登録可能リミットなら登録できない
            if (favorite.Count >= SystemManager.Instance.skillData.favoriteNum)
            {
                return;
            }

            favorite.Add(item);
            item.setCursor(true, 0);
            setText();
        }

        // Update is called once per frame
        void Update()
        {
            // While the box is hidden, cancel opens it and the pad helper runs. While it is shown,
            // the helper is paused and cancel closes the box.
            if (!MessageBox.gameObject.activeSelf)
            {
                if (AppInput.Instance.isCancel)
                {
                    dispMessageBox();
                }

                helper.update();
                return;
            }

            if (AppInput.Instance.isCancel)
            {
                hideMessageBox();
            }
        }
    }
}
