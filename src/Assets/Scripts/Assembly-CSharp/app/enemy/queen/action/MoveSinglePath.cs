/*
 * Eases a shuriken from where it stood at start to one fixed target over lerpTime frame units,
 * then snaps onto it and finishes.
 */
using app.character;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class MoveSinglePath : Action
    {
        private const float IdleTime = 60f;

        private EnemyShuriken shuriken { get; set; }

        private float lerpTime { get; set; }

        private Vector3 oldPosition { get; set; }

        private Vector3 target { get; set; }

        private float timer { get; set; }

        public MoveSinglePath(Vector3 target, EnemyShuriken shuriken, float lerpSpeed = 120f)
        {
            this.target = target;
            this.shuriken = shuriken;
            this.lerpTime = lerpSpeed;
        }

        public override void start()
        {
            base.start();
            timer = 0f;
            oldPosition = shuriken.position;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            // The snap puts the shuriken exactly on target, which the eased step may not reach; a
            // lerpTime of 0 snaps on the first update.
            if(timer >= lerpTime)
            {
                shuriken.position = target;
                isFinished = true;
            }
            else
            {
                shuriken.position = Vector3.Lerp(oldPosition, target, 
                    (timer / lerpTime).easingLerp(EasingLerps.EasingInOutType.EaseInOut));
            }
        }
    }
}
