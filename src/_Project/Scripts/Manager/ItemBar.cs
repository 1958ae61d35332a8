/*
 * Draws a progress bar by setting its sprite's local x scale to a value from 0 to 1.
 */
using UnityEngine;

namespace app
{
    // 調べる(長押し)の進み具合を示すバー。rate(0～1)でBarの横幅が伸びる
    public class ItemBar : MonoBehaviour
    {
        [SerializeField]
        SpriteRenderer Bar = null;

        float _rate;

        public float rate
        {
            get { return _rate; }
            set
            {
                // Out-of-range values are clamped, so 1.3 shows a full bar and rate then returns
                // 1.
                _rate = Mathf.Clamp01(value);
                if (Bar != null)
                {
                    var scale = Bar.transform.localScale;
                    scale.x = _rate;
                    Bar.transform.localScale = scale;
                }
            }
        }
    }
}
