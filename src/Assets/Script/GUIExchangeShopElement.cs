/*
 * One exchange row. It keeps how many of its material the player converts to the enum value below
 * and clamps that count to what the row holds plus what its parent row sends down. It shows the
 * totals before and after. A click pushes the new count to the child row as parentCount, and every
 * change reports the count up to the parent as childCount, so linked rows stay consistent.
 */
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace app
{
    public class GUIExchangeShopElement : PooledObject
    {
        [SerializeField]
        private Text TextLeft = default;
        [SerializeField]
        private Text TextCenter = default;
        [SerializeField]
        private Text TextRight = default;
        [SerializeField]
        private Button ButtonR_1 = default;
        [SerializeField]
        private Button ButtonR_10 = default;
        [SerializeField]
        private Button ButtonL_1 = default;
        [SerializeField]
        private Button ButtonL_10 = default;
        /// <summary>
        /// Max marks a row with no setup yet; setCount ignores changes until setup replaces it.
        /// </summary>
        public Inventory.Material material { get; private set; } = Inventory.Material.Max;
        private int _count;
        private StringBuilder builder { get; } = new StringBuilder();
        public int count
        {
            get => _count;
        }
        /// <summary>
        /// This material's total after the exchange; a parent at 2 with this row at 1 and 0 held
        /// gives 2 - 1 + 0 = 1.
        /// </summary>
        public int estimated
        {
            get
            {
                if (parent != null)
                {
                    return parent.count - count + app.manager.GameManager.inventory.getMaterialNum(material);
                }
                return app.manager.GameManager.inventory.getMaterialNum(material) - count;
            }
        }
        private void setCount(int count, bool notify)
        {
            if (material == Inventory.Material.Max)
            {
                return;
            }
            _count = count;
            var num = app.manager.GameManager.inventory.getMaterialNum(material);

            // The upper bound counts material arriving from the parent: holding 0 while the parent
            // sends 2 allows at most 2.
            _count = _count.clamp(0, num + parentCount);
            if (_count <= 0)
            {
                ButtonL_1.interactable = false;
                ButtonL_10.interactable = false;
            }
            else
            {
                ButtonL_1.interactable = true;
                ButtonL_10.interactable = true;
            }
            if (_count >= num + parentCount)
            {
                ButtonR_1.interactable = false;
                ButtonR_10.interactable = false;
            }
            else
            {
                ButtonR_1.interactable = true;
                ButtonR_10.interactable = true;
            }

            updateText();
            owner.onValueChanged();

            // Only clicks push down to the child; the echoes use false, so a change travels down
            // once and then climbs back up the parents and stops instead of bouncing.
            if (notify)
            {
                child?.onParentValueChanged(_count);
            }
            parent?.onChildValueChanged(_count);
        }
        /// <summary>
        /// When the parent lowers its count, this row's count can be clamped down, and the new
        /// value is then reported back up.
        /// </summary>
        private void onParentValueChanged(int num)
        {
            parentCount = num;
            setCount(count, false);
        }
        private void onChildValueChanged(int num)
        {
            childCount = num;
            setCount(count, false);
        }

        private int parentCount { get; set; }
        private int childCount { get; set; }
        private GUIExchange owner { get; set; }
        private GUIExchangeShopElement parent { get; set; }
        public GUIExchangeShopElement child { get; private set; }
        public void setup(Inventory.Material material, GUIExchange owner)
        {
            this.material = material;
            this.owner = owner;
            child = null;
            parent = null;
            parentCount = 0;
            childCount = 0;
            setCount(0, false);
        }
        public void setChild(GUIExchangeShopElement child)
        {
            this.child = child;
            child.parent = this;
        }
        private void updateText()
        {
            builder.Clear();
            // Left shows what remains of this material, right shows the total of the material
            // below; with 0 Strength2 held, 2 arriving and 1 converted, the left shows 1.
            builder.Append(TextManager.getText(TextManager.Category.Material, 2 + (int)material)).Append(' ').Append(app.manager.GameManager.inventory.getMaterialNum(material) - count + parentCount);
            TextLeft.text = builder.ToString();

            builder.Clear();
            builder.Append(TextManager.getText(TextManager.Category.Material, 1 + (int)material)).Append(' ').Append(app.manager.GameManager.inventory.getMaterialNum(material - 1) + count - childCount);
            TextRight.text = builder.ToString();
            TextCenter.text = count.toString();
        }

        private void Start()
        {
            ButtonL_1.OnClickAsObservable().Subscribe(_ => setCount(count - 1, true)).AddTo(gameObject);
            ButtonL_10.OnClickAsObservable().Subscribe(_ => setCount(count - 10, true)).AddTo(gameObject);
            ButtonR_1.OnClickAsObservable().Subscribe(_ => setCount(count + 1, true)).AddTo(gameObject);
            ButtonR_10.OnClickAsObservable().Subscribe(_ => setCount(count + 10, true)).AddTo(gameObject);
        }
    }
}
