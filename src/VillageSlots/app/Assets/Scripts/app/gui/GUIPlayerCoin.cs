/*
 * Shows a player coin count in a UI Text and keeps it current. In OldCoin mode it watches the
 * inventory's oldCoin value, while Game and Base mode both watch the user data's coins.
 * ObserveEveryValueChanged polls the value each frame and writes the number as text when it
 * changes. AddTo ends the subscription when this object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;

namespace app.gui
{
    /// <summary>プレイヤーのコイン所持数</summary>
    public class GUIPlayerCoin : MonoBehaviour
    {
        public enum Mode
        {
            Game,           // ゲーム内
            Base,           // ベース基地
            OldCoin,        // 古びたコイン
        }
        [SerializeField]
        Mode CoinMode = default;
        
        void Start()
        {
            if( this.CoinMode == Mode.OldCoin )
            {
                var man = InventoryManager.Instance;
                man.ObserveEveryValueChanged( x => man.getInventory().oldCoin )
                    .Select( x => x.ToString() )
                    .Subscribe( x => {
                        this.Text.text = x;
                    } )
                    .AddTo( this.gameObject );
            }
            else
            {
                // コインの所持数
                Singleton<SystemManager>.Instance.userData.ObserveEveryValueChanged( x => x.coins )
                    .Select( x => x.ToString() )
                    .Subscribe( x => {
                        this.Text.text = x;
                    } )
                    .AddTo( this.gameObject );
            }
        }

        /// <summary>
        /// Target label that Start writes into; it has to be assigned in the Inspector.
        /// </summary>
        [SerializeField]
        Text        Text        = default;
    }
}
