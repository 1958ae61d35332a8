/*
 * Moves the game model in a straight line along the moveDirection captured at start. Speed grows
 * by accel per time unit up to maxSpeed. The action finishes once the distance travelled passes
 * maxDistance, and the last step is trimmed so the total equals maxDistance.
 */
using System;
using System.Linq;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// 移動(直線)
    /// </summary>
    class MoveAcceleration : Action
    {
        Vector3 direction;

        float maxDistance { get; set; }
        float accel { get; set; }
        float maxSpeed { get; set; }
        float speed { get; set; }
        float distance { get; set; }

        public MoveAcceleration(float accel, float maxSpeed, float maxDistance)
        {
            this.accel = accel;
            this.maxDistance = maxDistance;
            this.maxSpeed = maxSpeed;
        }

        public override void start()
        {
            base.start();
            distance = 0f;
            speed = 0f;
            // The direction is captured once, so later changes to moveDirection do not steer this
            // move.
            direction.x = cachedGameModel.moveDirection.cos();
            direction.y = cachedGameModel.moveDirection.sin();
        }

        public override void update()
        {
            base.update();

            speed += accel * deltaTime;
            speed = Mathf.Min(speed, maxSpeed);
            


            var s = speed * deltaTime;
            distance += s;

            // With maxDistance 100, 95 already travelled and a step of 10, distance becomes 105
            // and the step is cut to 5, landing exactly on 100.
            if (distance > maxDistance)
            {
                s -= distance - maxDistance;
                isFinished = true;
            }
            cachedGameModel.position += direction * s;
        }
    }
}
