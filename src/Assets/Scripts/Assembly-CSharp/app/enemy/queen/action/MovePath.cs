/*
 * Carries a shuriken through a list of points, easing each leg and snapping on arrival, repeating
 * the list loopCount times. The first pass begins at startIndex, but each repeat starts from index
 * 0. The first leg starts wherever the shuriken stood.
 */
using System;
using app.character;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class MovePath : Action
    {
        private const float IdleTime = 60f;

        private Vector3[] positions { get; set; }

        private int index { get; set; }

        private EnemyShuriken shuriken { get; set; }

        private float timer { get; set; }

        private float lerpTime { get; set; }

        private int startIndex { get; set; }

        private Vector3 oldPosition { get; set; }

        /// <summary>
        /// When set, leg time scales with leg length, with lerpTime covering 32 units; lerpTime 120
        /// on a 64-unit leg takes 240 frame units.
        /// </summary>
        public bool dependsOnDistance { get; set; }
        
        private int loopCount { get; set; }

        private int loop { get; set; }

        public MovePath(Vector3[] positions, EnemyShuriken shuriken, float lerpSpeed = 120, int startIndex = 0, int loopCount = 1)
        {
            this.positions = positions;
            this.shuriken = shuriken;
            this.lerpTime = lerpSpeed;
            this.startIndex = startIndex;
            this.loopCount = loopCount;
        }

        public override void start()
        {
            base.start();
            timer = 0f;
            oldPosition = shuriken.position;
            index = startIndex;
            loop = 0;
        }

        public override void update()
        {
            base.update();

            Vector3 position = positions[index];
            timer += deltaTime;
            var lt = lerpTime;
            if(dependsOnDistance)
            {
                // A zero-length leg gives 0 here, so it completes on that update without reaching
                // the division.
                lt = lerpTime * oldPosition.lengthXY(position) / 32;
            }
            if(timer >= lt)
            {
                ++index;
                shuriken.position = position;
                oldPosition = position;
                timer = 0f;
                if(index >= positions.Length)
                {
                    // loop counts finished passes; loopCount 1 ends after the first.
                    if(++loop < loopCount)
                    {
                        index = 0;
                    }
                    else
                    {
                        isFinished = true;
                    }
                }
            }
            else
            {
                shuriken.position = Vector3.Lerp(oldPosition, position, 
                    (timer / lt).easingLerp(EasingLerps.EasingInOutType.EaseInOut));
            }
        }
    }
}
