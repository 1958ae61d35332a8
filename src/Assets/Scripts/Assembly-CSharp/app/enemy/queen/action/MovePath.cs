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

        public bool dependsOnDistance { get; set; }
        
        public MovePath(Vector3[] positions, EnemyShuriken shuriken, float lerpTime = 120, int startIndex = 0)
        {
            this.positions = positions;
            this.shuriken = shuriken;
            this.lerpTime = lerpTime;
            this.startIndex = startIndex;
        }

        public override void start()
        {
            base.start();
            timer = 0f;
            oldPosition = shuriken.position;
            index = startIndex;
        }

        public override void update()
        {
            base.update();

            Vector3 position = positions[index];
            timer += deltaTime;
            var lt = lerpTime;
            if(dependsOnDistance)
            {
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
                    isFinished = true;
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
