/*
 * One entry button in the customisation shop. It reports clicks to GUICustomizeShop and shows its
 * price, selection cursor and equip marker. Ownership and price are looked up by ID from the user
 * data and MasterTable. The price label changes only when updatePriceText is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app.gui
{
    public class GUICustomizeElement : GUIButtonBase
    {
        [SerializeField]
        public Text Price;
        [SerializeField]
        public GameObject SelectCursor;
        [SerializeField]
        public Image Image;

        [SerializeField]
        private GameObject Equip;
        [SerializeField]
        private int ID;

        //! 売却価格
        public string cost
        {
            get
            {
                if(isOwned)
                {
                    return "---";
                }
                return price.ToString();
            }
        }

        /// <summary>
        /// IDs 0 and 1 always count as owned, through hasCustomize.
        /// </summary>
        public bool isOwned => SystemManager.Instance.userData.hasCustomize(ID);

        public int id => ID;

        /// <summary>
        /// MasterTable.customizePrice must have an entry for every ID used in the inspector.
        /// </summary>
        public uint price => MasterTable.customizePrice[ID];


        public override void Awake()
        {
            base.Awake();
            // base.Awake must run first because it assigns button.
            button.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    onClick();
                }).AddTo(gameObject);
        }

        public void updatePriceText()
        {
            Price.text = cost;
        }


        private void onClick()
        {
            GUICustomizeShop.Instance.onClicked(this);
        }

        public void setSelect(bool flag)
        {
            SelectCursor.SetActive(flag);
        }

        public void setEquip(bool flag)
        {
            Equip.gameObject.SetActive(flag);
        }
    }
}
