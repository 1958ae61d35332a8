/*
 * Mirrors the user's skill power into a Text label. Awake writes the current value at once, then a
 * per-frame change watch on SystemManager rewrites it whenever skillPower changes, until this
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;

namespace app.gui
{
    public class GUIPlayerSkillPower : MonoBehaviour
    {
        public Text Text = default;

        public void Awake()
        {
            this.Text.text = Singleton<SystemManager>.Instance.userData.skillPower.ToString();
            Singleton<SystemManager>.Instance.ObserveEveryValueChanged( x => x.userData.skillPower )
                    .Select( x => x.ToString() )
                    .Subscribe( x => {
                        this.Text.text = x;
                    } )
                    .AddTo( this.gameObject );
        }        
    }
}
