/*
 * Moves the game model toward position with SmoothDamp, using time as the smoothing time and the
 * model's deltaTime. It moves along both axes or only along the one selected in axis. With
 * useTargetPos, the target is copied from the model's targetPos at start. The action finishes once
 * the model is close enough to the target.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// 入場用
    /// </summary>
    class SmoothMover : Action
    {
        [FlagsAttribute]
        public enum Axis
        {
            X = 1,
            Y = 2,
        }

        /// <summary>
        /// Damping velocities carried between updates. velocity serves the single-axis cases and
        /// velocityV the two-axis case. start does not reset either one.
        /// </summary>
        float velocity;
        Vector3 velocityV;

        public Axis axis { get; set; } = Axis.X | Axis.Y;
        public Vector2 position = Vector2.zero;
        public float time { get; set; }
        public bool useTargetPos { get; set; }

        public override void start()
        {
            base.start();
            if (useTargetPos)
            {
                position.x = cachedGameModel.targetPos.x;
                position.y = cachedGameModel.targetPos.y;
            }
        }

        public override void update()
        {
            // With both flags set, X and Y are damped together and z is kept.
            if ((axis & (Axis.X | Axis.Y)) == (Axis.X | Axis.Y))
            {
                var pos = cachedGameModel.position;
                var targetPos = new Vector3(position.x, position.y, pos.z);
                pos = Vector3.SmoothDamp(pos, targetPos, ref velocityV, time, float.MaxValue, cachedGameModel.deltaTime);
                cachedGameModel.position = pos;
                // The squared distance threshold of 0.001 means within about 0.032 units.
                if ((cachedGameModel.position - targetPos).sqrMagnitude < 0.001f)
                {
                    isFinished = true;
                }
            }
            else if ((axis & Axis.X) != 0)
            {
                var pos = cachedGameModel.position;
                var p = pos.x;
                p = Mathf.SmoothDamp(p, position.x, ref velocity, time, float.MaxValue, cachedGameModel.deltaTime);
                pos.x = p;
                cachedGameModel.position = pos;
                // The single-axis cases use an absolute threshold of 0.001.
                if (Mathf.Abs(pos.x - position.x) < 0.001f)
                {
                    isFinished = true;
                }
            }
            else if ((axis & Axis.Y) != 0)
            {
                var pos = cachedGameModel.position;
                var p = pos.y;
                p = Mathf.SmoothDamp(p, position.y, ref velocity, time, float.MaxValue, cachedGameModel.deltaTime);
                pos.y = p;
                cachedGameModel.position = pos;
                if (Mathf.Abs(pos.y - position.y) < 0.001f)
                {
                    isFinished = true;
                }
            }
        }
    }
}
