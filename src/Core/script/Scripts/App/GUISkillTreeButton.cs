/*
 * Makes one purchasable skill in the tree. It stores its base master-list index, level caps and
 * display parts, and passes its clicks to the GUISkillTree singleton. Its level is set from
 * outside, and each level index is SkillID plus that level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app.gui
{
    public class GUISkillTreeButton : GUIButtonBase
    {
        [SerializeField]
        public int SkillID;
        [SerializeField]
        int MaxLevel;
        [SerializeField]
        int ManiacLevel;
        [SerializeField]
        public int MessageID;
        [SerializeField]
        public Text Price;
        [SerializeField]
        public GameObject SelectCursor;
        [SerializeField]
        public Image Image;

        int _currentLevel = 0;

        /// <summary>
        /// Setting the level also refreshes the price label, which shows "---" once the level
        /// reaches maxLevel.
        /// </summary>
        public int currentLevel
        {
            get { return _currentLevel; }
            set
            {
                _currentLevel = value;
                if (isMaxLevel)
                {
                    Price.text = "---";
                    return;
                }
                Price.text = price.ToString();
            }
        }

        /// <summary>
        /// On a second run ManiacLevel replaces MaxLevel, but only when it is positive, so 0 keeps
        /// the normal cap.
        /// </summary>
        public int maxLevel
        {
            get
            {
                if (Singleton<SystemManager>.Instance.isSecondRun && ManiacLevel > 0)
                {
                    return ManiacLevel;
                }
                return MaxLevel;
            }
        }

        public bool isMaxLevel
        {
            get { return currentLevel >= maxLevel; }
        }

        /// <summary>
        /// Shows text instead of a number at max level, so it never reads the master list there.
        /// </summary>
        public string cost
        {
            get
            {
                if(isMaxLevel)
                {
                    return TextManager.getText(TextManager.Category.System2, 35);
                }
                return price.ToString();
            }
        }

        /// <summary>
        /// Cost of the next level, read from the master list at SkillID + currentLevel.
        /// </summary>
        public uint price
        {
            get
            {
                var t = MasterTable.skillList;
                return t[SkillID + currentLevel].cost;
            }
        }

        public string infomation
        {
            get
            {
                return TextManager.getText(TextManager.Category.ItemCommentary, MessageID);
            }
        }

         public string itemName
        {
            get
            {
                return TextManager.getText(TextManager.Category.Item, MessageID);
            }
        }

        public override void Awake()
        {
            base.Awake();
            // Clicks are forwarded to GUISkillTree.onClicked, which owns the selection and
            // purchase logic.
            button.OnClickAsObservable().Subscribe(_ => {
                onClick();
            }).AddTo(gameObject);
        }

        void onClick()
        {
            Singleton<GUISkillTree>.Instance.onClicked(this);
        }   

        public void setSelect(bool flag)
        {
            SelectCursor.SetActive(flag);
        }
    }
}
