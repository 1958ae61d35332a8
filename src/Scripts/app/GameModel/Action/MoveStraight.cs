/*
 * Moves the game model by distance along moveDirection plus dirOffset over duration, with optional
 * in-out easing. Each update moves only the difference between the new progress and the amount
 * already moved (old). Other movement applied to the model in between is therefore kept, and the
 * final frame adds exactly the remainder.
 */
using System;
using UnityEngine;
using app.manager;
using static EasingLerps;

namespace app.gamemodel.action
{
    /// <summary>
    /// 移動(直線)
    /// </summary>
    public class MoveStraight : Action
    {
        Vector3 dir;

        float distance { get; set; }
        float duration { get; set; }
        float old { get; set; }
        float timer { get; set; }
        public float dirOffset { get; set; }
        public EasingInOutType easing { get; set; }
        public bool useEasing { get; set; }

        public MoveStraight(float dist = 32.0f, float dur = 10.0f)
        {
            distance = dist;
            duration = dur;
        }

        public override void start()
        {
            base.start();
            old = 0.0f;
            timer = 0.0f;

            var ad = cachedGameModel.moveDirection + dirOffset;
            dir.x = ad.cos();
            dir.y = ad.sin();
        }

        public override void update()
        {
            base.update();

            timer += deltaTime;
            if (timer >= duration)
            {
                // At or past duration the remaining distance is applied at once. With distance 32
                // and old 30 the model moves 2. A duration of 0 or less moves the whole distance
                // on the first update.
                cachedGameModel.move(dir.x * (distance - old), dir.y * (distance - old));
                isFinished = true;
            }
            else
            {
                // Linear example: duration 10 and timer 5 give it 0.5, so n is 16 and the model
                // moves 16 - old this frame.
                var it = timer / duration;
                if (useEasing)
                {
                    it = EasingLerps.EasingLerp(EasingLerpsType.InOut, easing, it, 0.0f, 1.0f, 1.0f);
                }

                var n = it * distance;
                cachedGameModel.move(dir.x * (n - old), dir.y * (n - old));
                old = n;
            }
        }
    }
}
