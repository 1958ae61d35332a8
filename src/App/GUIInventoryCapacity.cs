/*
 * Keeps a capacity label in step with the shared inventory: two per-frame watchers, one on the
 * item count and one on maxCount, both rebuild the text through updateItemCountText.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app
{
    public class GUIInventoryCapacity : MonoBehaviour
    {
        [SerializeField]
        private Text Capacity;

        private void Awake()
        {
            InventoryManager.inventory.ObserveEveryValueChanged(x => x.items.Count)
                .Subscribe(a =>
                {
                    updateItemCountText(a);                    
                })
                .AddTo(this.gameObject);

            InventoryManager.inventory.ObserveEveryValueChanged(x => x.maxCount)
                .Subscribe( _ => 
                {
                    updateItemCountText(InventoryManager.inventory.items.Count);
                })
                .AddTo(this.gameObject);     
        }

        /// <summary>
        /// Formats count/max and adds a FULL line when the inventory reports full; for example, 12
        /// items of 20 gives "12/20".
        /// </summary>
        void updateItemCountText(int x)
        {
            var sb = AppString.build(x.ToString()).Append('/').Append(InventoryManager.inventory.maxCount);
            if(InventoryManager.inventory.isFull)
                sb.Append("\nFULL");
            
            Capacity.text = sb.ToString();
        }
    }
}
