/*
 * Steers a flying enemy toward its target by turning moveDirection a bounded angle per frame and
 * moving along it, so it arcs instead of heading straight in. It plays the Run clips from
 * MultiAnimationHashes, re-chosen only when the enemy's facing changes, and finishes once within
 * range.
 */
using app.character;
using app.gamemodel;
using UnityEngine;

namespace app.enemy.action
{
    public class ChaseFlyer : Action
    {
        private GameModel.Direction dir { get; set; }

        private int right { get; set; }

        private int up { get; set; }

        private int down { get; set; }

        /// <summary>
        /// Maximum turn in radians per deltaTime unit.
        /// </summary>
        private float angleSpeed { get; set; }  = 0.1f;

        private float range { get; set; }

        public ChaseFlyer(float r = 32f)
        {
            // Squared radius for comparison with lengthXYSq; a negative r gives -1, which is never
            // reached.
            if(r >= 0f)
            {
                range = r.sq();
            }
            else
            {
                range = -1f;
            }

            right = MultiAnimationHashes.Run.Item1;
            up    = MultiAnimationHashes.Run.Item2;
            down  = MultiAnimationHashes.Run.Item3;
        }
        public override void start()
        {
            base.start();
            dir = cachedGameModel.getDirection();
            setAnimation();
        }

        private void setAnimation()
        {
            switch(dir)
            {
                case GameModel.Direction.Right:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(right, -1, 0f);
                break;

                case GameModel.Direction.Left:
                    cachedGameModel.flipSplite(true);
                    cachedAnimator.Play(right, -1, 0f);
                break;

                case GameModel.Direction.Up:
                    cachedAnimator.Play(up, -1, 0f);
                    cachedGameModel.flipSplite(false);
                break;

                case GameModel.Direction.Down:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(down, -1, 0f);
                break;
            }
        }

        public override void update()
        {
            base.update();

            var d = cachedEnemy.getDirection();
            if(dir != d)
            {
                dir = d;
                setAnimation();
            }

            var target = cachedGameModel.targetPos - cachedGameModel.position;
            float moveDir = cachedGameModel.moveDirection;
            float tgtDir = Mathf.Atan2(target.y, target.x);
            float diff = moveDir.angleDiff(tgtDir);

            // Example with deltaTime 1: the turn limit is 0.1 rad, so a 0.05 rad gap snaps
            // straight onto the target bearing, while a 0.5 rad gap closes by 0.1 this frame.
            float a = angleSpeed * deltaTime;
            if(diff.abs() <= a)
            {
                cachedGameModel.moveDirection = tgtDir.normalizeRad();
            }
            else
            {
                cachedGameModel.moveDirection += diff.normalize() * a;
                // Re-normalized after stepping so the stored angle does not drift outside the
                // wrapped range.
                cachedGameModel.moveDirection = cachedGameModel.moveDirection.normalizeRad();
            }

            cachedEnemy.moveDeltaDirection(cachedGameModel.moveDirection);

            if(cachedEnemy.targetPos.lengthXYSq(cachedEnemy.position) <= range)
            {
                isFinished = true;
            }
        }
    }
}
