/*
 * Runs the material exchange screen. It builds rows from a fixed list for the materials the player
 * holds and links adjacent materials into parent/child pairs. The chosen counts are summed up in a
 * confirmation box, and on confirmation each row's count is moved from its material to the enum
 * value just below it, after which a save is requested. Rows report every count change through
 * onValueChanged, which enables or disables the exchange button. Rows come from a pool created in
 * Awake and go back to it on every rebuild and on disable.
 */
using System.Collections.Generic;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class GUIExchange : MonoBehaviour
    {
        [SerializeField]
        private GUIExchangeShopElement ElementPrefab = default;
        [SerializeField]
        private Transform ContentParent = default;
        [SerializeField]
        private Button ExchangeButton = default;
        [SerializeField]
        private Text ExchangeText = default;
        [SerializeField]
        private GUIMessageBox ExchangeWindow = default;
        /// <summary>
        /// Shown rows in exchangeList order.
        /// </summary>
        private List<GUIExchangeShopElement> elements { get; } = new List<GUIExchangeShopElement>();
        private ObjectPool pool { get; set; }
        /// <summary>
        /// A true flag also shows the row when only the material one enum value above is held, so
        /// the row can receive what the row above converts.
        /// </summary>
        private (Inventory.Material, bool)[] exchangeList = new (Inventory.Material, bool)[]
        {
            (Inventory.Material.Strength2, true),
            (Inventory.Material.Strength3, false),
            (Inventory.Material.Defence2, true),
            (Inventory.Material.Defence3, false),
            (Inventory.Material.Magic2, true),
            (Inventory.Material.Magic3, false),
            (Inventory.Material.Life2, true),
            (Inventory.Material.Life3, false),
            (Inventory.Material.Agility2, true),
            (Inventory.Material.Agility3, false),
            (Inventory.Material.Energy2, true),
            (Inventory.Material.Energy3, false),

            (Inventory.Material.Earth2, false),
            (Inventory.Material.Forest2, false),
            (Inventory.Material.Dark2, false),
            (Inventory.Material.Ancient2, false),
            (Inventory.Material.Water2, false),
            (Inventory.Material.Fire2, false),
            (Inventory.Material.Queen2, false),
            (Inventory.Material.Ice2, false),
            (Inventory.Material.Evil2, false),
        };

        private StringBuilder builder { get; } = new StringBuilder();
        private class Work
        {
            public Inventory.Material mat;
            public int current;
            public int count;
        }
        private List<Work> temp { get; } = new List<Work>();
        private void Awake()
        {
            // Awake runs before OnEnable, so the pool already exists when reflesh first uses it.
            pool = new ObjectPool(ElementPrefab, ContentParent);
            ExchangeButton.OnClickAsObservable().Subscribe(_ => onExchange()).AddTo(gameObject);
        }

        private void onExchange()
        {
            builder.Clear();
            temp.Clear();

            var inventory = app.manager.GameManager.inventory;
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                var element = elements[i];
                var estimated = element.estimated;
                // A row goes into the summary when it has its own count or when its estimated
                // total differs because its parent sends material down.
                if (element.count != 0 || estimated != app.manager.GameManager.inventory.getMaterialNum(element.material))
                {
                    if (estimated != app.manager.GameManager.inventory.getMaterialNum(element.material))
                    {
                        builder.Append(TextManager.getText(TextManager.Category.Material, 2 + (int)element.material)).Append(' ').Append(estimated).Append('(');
                        // With Strength2 held at 0, Strength3 sending 2 and Strength2 converting
                        // 1, estimated is 1 and the line shows 1(+1).
                        var dif = estimated - app.manager.GameManager.inventory.getMaterialNum(element.material);
                        if (dif > 0)
                        {
                            builder.Append('+');
                        }
                        builder.Append(dif).Append(")\n");
                    }
                    // A row without a child has no row for the material below it, so that
                    // material's new total is summed up here; text id 1 + material is that
                    // material's name id under the 2 + value scheme.
                    if (element.child == null && element.count > 0)
                    {
                        var dif = element.count;
                        builder.Append(TextManager.getText(TextManager.Category.Material, 1 + (int)element.material)).Append(' ').Append(app.manager.GameManager.inventory.getMaterialNum(element.material - 1) + element.count).Append('(');
                        if (dif > 0)
                        {
                            builder.Append('+');
                        }
                        builder.Append(dif).Append(")\n");
                    }
                }
            }

            ExchangeWindow.gameObject.SetActive(true);
            ExchangeWindow.enableYesNo();
            ExchangeText.text = builder.ToString();
        }

        public void executeExchange()
        {
            // Does nothing when every count is zero.
            if (!checkExchange())
            {
                return;
            }

            var inventory = app.manager.GameManager.inventory;
            // Going from the last row back applies the higher materials first: Strength3 adds 2 to
            // Strength2 before Strength2 spends its 1, so no total goes below zero midway.
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                var element = elements[i];
                var num = element.count;
                if (num == 0)
                {
                    continue;
                }
                inventory.addMaterial(element.material, -num);
                inventory.addMaterial(element.material - 1, num);
            }

            ExchangeWindow.gameObject.SetActive(false);
            // Rebuilds the rows from the new inventory, which resets every count to zero.
            reflesh();
            Singleton<SystemManager>.Instance.requestSave(true, AppSaveData.SaveOption.Normal);
        }

        private void OnEnable()
        {
            reflesh();
        }

        private void reflesh()
        {
            ExchangeButton.interactable = false;

            pool.disposeAll(false);
            elements.Clear();
            GUIExchangeShopElement top = null;
            // top is the previously shown row, used to link neighbours.
            foreach (var (item, top2) in exchangeList)
            {
                //保持数が0なら非表示
                if (app.manager.GameManager.inventory.getMaterialNum(item) != 0 || (top2 && app.manager.GameManager.inventory.getMaterialNum(item + 1) != 0))
                {
                    var element = pool.request<GUIExchangeShopElement>(ContentParent);
                    // Pooled instances are reparented, so their scale is reset.
                    element.transform.localScale = Vector3.one;
                    element.setup(item, this);
                    elements.Add(element);
                    // When the new row's material is one above the previous row's, the new row
                    // becomes the parent, as Strength3 does for Strength2; rows whose materials
                    // are not adjacent enum values stay unlinked.
                    if (top != null && top.material == element.material - 1)
                    {
                        element.setChild(top);
                    }
                    top = element;
                }
            }
        }

        private void OnDisable()
        {
            pool.disposeAll(false);
            elements.Clear();
        }

        /// <summary>
        /// True when any row has a nonzero count; it gates both the button and executeExchange.
        /// </summary>
        private bool checkExchange()
        {
            foreach (var element in elements)
            {
                if (element.count != 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void onValueChanged()
        {
            if (checkExchange())
            {
                ExchangeButton.interactable = true;
            }
            else
            {
                ExchangeButton.interactable = false;
            }
        }
    }
}
