/*
 * Reapplies the stage's additional water colours to the sprite material whenever GameManager's
 * colorIndex changes. It disables itself when the current stage colour profile has none.
 */
using UnityEngine;
using UniRx;

namespace app
{
    public class WaterShaderController : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer Sprite;

        void Start()
        {
            if (manager.GameManager.Instance != null)
            {
                // ObserveEveryValueChanged also emits the first value, so updateColor runs once at
                // start. The subscription ends with this GameObject.
                manager.GameManager.Instance.ObserveEveryValueChanged(_ => _.colorIndex)
                    .Subscribe(_ =>
                    {
                        updateColor();
                    })
                    .AddTo(this.gameObject);
            }
        }

        void updateColor()
        {
            var profile = manager.GameManager.Instance.stageColor;
            if (profile == null || !profile.UseAdditionalColor)
            {
                // Disabling only stops this component's Unity callbacks. The subscription keeps
                // firing and can enable it again.
                this.enabled = false;
                return;
            }
            this.enabled = true;
            Sprite.material.SetColor("_Color", profile.AdditionalColorA);
            Sprite.material.SetColor("_HighLight", profile.AdditionalColorB);
        }
    }
}
