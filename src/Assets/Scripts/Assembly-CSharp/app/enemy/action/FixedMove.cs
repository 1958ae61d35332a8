/*
 * Slides an enemy from where it stands to its targetPos over duration frame units along an easing
 * curve, then snaps exactly onto the target and finishes.
 */
using UnityEngine;

namespace app.enemy.action
{
    public class FixedMove : Action
    {
        public float duration { get; set; } = 1f * 60f;

        public EasingLerps.EasingInOutType easing { get; set; }

        private float timer { get; set; }

        Vector3 targetPos;

        Vector3 currentPos;
        
        public override void start()
        {
            base.start();
            currentPos = cachedEnemy.position;
            // Both ends are captured here, so later changes to targetPos do not affect this move.
            targetPos = cachedEnemy.targetPos;
            timer = 0f;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            // Checked before the division, so a duration of 0 snaps on the first update.
            if(timer >= duration)
            {
                cachedEnemy.position = targetPos;
                isFinished = true;
                return;
            }

            var n = (timer / duration).easingLerp(easing);
            cachedEnemy.position = Vector3.Lerp(currentPos, targetPos, n);
        }
    }
}
