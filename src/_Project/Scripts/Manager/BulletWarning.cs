/*
 * Pooled warning marker that blinks while active by driving its sprite's alpha with a sine wave.
 */
using UnityEngine;

namespace app
{
    // 弾の着弾予告マーク。GameManager.setWarningで置かれ、弾が消える時にdisposeされる。点滅する
    public class BulletWarning : PooledObject
    {
        [SerializeField]
        SpriteRenderer Sprite = null;

        float timer { get; set; }

        void OnEnable()
        {
            timer = 0;
        }

        void Update()
        {
            timer += Time.deltaTime * 60.0f;
            if (Sprite != null)
            {
                var c = Sprite.color;
                // Alpha swings between 0 and 1, and at 0.3 rad per frame one blink lasts about 21
                // frames; OnEnable resets timer, so each reuse from the pool starts at alpha 0.5.
                c.a = 0.5f + 0.5f * Mathf.Sin(timer * 0.3f);
                Sprite.color = c;
            }
        }
    }
}
