/*
 * Pooled floating damage number. set writes the value and colour into the Label and restarts the
 * timer. After that, each Update moves it up by Rise per 60 fps frame and fades it out. Once Life
 * frames have passed, it is handed back through dispose.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    // ダメージ数値の表示。浮き上がりながら消えて、プールに戻る
    public class NumberControl : PooledObject
    {
        [SerializeField]
        Text Label = null;

        //表示時間(フレーム)
        [SerializeField]
        float Life = 40.0f;

        //上昇速度(ピクセル/フレーム)
        [SerializeField]
        float Rise = 0.5f;

        float timer { get; set; }
        Color color { get; set; } = Color.white;

        public int value { get; private set; }

        public void set(int num, Color color)
        {
            value = num;
            this.color = color;
            timer = 0;
            if (Label != null)
            {
                Label.text = num.ToString();
                Label.color = color;
            }
        }

        void Update()
        {
            float frame = Time.deltaTime * 60.0f;
            timer += frame;
            transform.position += new Vector3(0, Rise * frame, 0);
            if (Label != null)
            {
                var c = color;
                // Alpha stays at 1 for the first half of Life and then falls linearly; with Life
                // 40, timer 30 gives 0.5.
                c.a = Mathf.Clamp01(2.0f - 2.0f * timer / Life);
                Label.color = c;
            }
            if (timer >= Life)
            {
                if (!dispose()) Destroy(gameObject);
            }
        }
    }
}
