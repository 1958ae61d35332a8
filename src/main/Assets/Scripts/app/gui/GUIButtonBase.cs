/*
 * Base class for pooled UI buttons. Awake finds the Button and can apply the shared button colours
 * from SystemManager. If a GUI sound type is chosen, it plays that sound on every click.
 * Subclasses must call base.Awake before using button.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using m = app.manager;

namespace app.gui
{
    public class GUIButtonBase : PooledObject
    {
        [SerializeField]
        private bool SetColor = true;

        [SerializeField]
        private m.SEManager.GUISEType SeType = m.SEManager.GUISEType.None;

        [SerializeField]
        protected Button button;

        public virtual void Awake()
        {
            // Replaces any inspector-assigned button with the Button on this GameObject.
            button = this.GetComponent<Button>();
            if (SetColor)
            {
                button.colors = SystemManager.Instance.Color.ButtonColors;
            }

            if(SeType != m.SEManager.GUISEType.None)
            {
                button.OnClickAsObservable().Subscribe(_ =>
                {
                    m.SEManager.Instance?.RequestSE(m.SEManager.SEType.GUI, (int)SeType);
                });
            }
        }

        /// <summary>
        /// Write-only property that replaces the Button's whole colour block.
        /// </summary>
        public ColorBlock color { set => button.colors = value; }

        public bool interactable { get => button.interactable; set => button.interactable = value; }
    }
}
