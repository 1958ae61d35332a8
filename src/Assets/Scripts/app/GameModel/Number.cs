/*
 * Stores an integer and mirrors it into an optional Text label. set and setColor skip the label
 * when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    // 数値の表示(宝の祠の値段など)
    public class Number : MonoBehaviour
    {
        [SerializeField]
        Text Label = null;

        public int value { get; private set; }

        public void set(int num)
        {
            value = num;
            if (Label != null) Label.text = num.ToString();
        }

        public void setColor(Color color)
        {
            if (Label != null) Label.color = color;
        }
    }
}
