/*
 * Fades the bullet's sprite colour from one colour to another over duration, clamping the blend at
 * 1 and finishing once the timer reaches duration.
 */
using app.bullet.action;
using UnityEngine;

namespace app.bullet.iceBarrier.action
{
    class ColorAnimation : BulletAction
    {
        private Color from { get; set; }
        private Color to { get; set; }
        private float duration { get; set; }
        private float timer { get; set; }

        public ColorAnimation(Color from, Color to, float duration)
        {
            this.from = from;
            this.to = to;
            this.duration = duration;
        }

        public override void start()
        {
            base.start();

            timer = 0f;
        }

        public override void update()
        {
            base.update();

            timer += cachedBullet.deltaTime;   

            // Clamping the weight makes the last frame land exactly on the end colour even when
            // the timer overshoots.
            cachedBullet.cachedSprite.color = Color.Lerp(from, to, (timer / duration).min(1f));

            if (timer >= duration)
            {
                isFinished = true;
            }
        }
    }
}
