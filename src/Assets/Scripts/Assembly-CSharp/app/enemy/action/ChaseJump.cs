/*
 * Moves an enemy along a path in hops. It waits in one animation for 6 frame units, then plays the
 * jump animation and moves along moveDirection until that clip ends, then re-aims and waits again.
 * The path destination is refreshed at start and every 60 frame units in either phase. The action
 * finishes whenever the enemy comes within range. Both tuples are (right, up, down), with left
 * mirroring right.
 */
using app.character;
using app.gamemodel;
using UnityEngine;

namespace app.enemy.action
{
    public class ChaseJump : Action
    {
        private int dir { get; set; }

        private (int,int,int) animWait { get; set; }

        private (int,int,int) animJump { get; set; }

        private float range { get; set; }

        public bool singleAnimation { get; set; }
    
        /// <summary>
        /// 0 is the wait phase, 1 the hop phase.
        /// </summary>
        private int routine { get; set; }

        private float timer { get; set; }

        private float pathTimer { get; set; }

        private const float PathUpdateTime = 60f;

        public ChaseJump((int, int, int) animation, (int, int, int) jump, float r = 32f)
        {
            // Squared radius to compare with lengthXYSq; a negative r stores -1, so distance never
            // ends the action.
            if(r >= 0f)
            {
                range = r.sq();
            }
            else
            {
                range = -1f;
            }

            this.animWait = animation;
            this.animJump = jump;
        }

        public override void start()
        {
            base.start();
            cachedEnemy.updatePathDestination();
            dir = (int) cachedEnemy.getDirection();
            setAnimation();
        }

        private void setAnimation()
        {
            switch((GameModel.Direction) dir)
            {
                case GameModel.Direction.Right:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(animWait.Item1, -1, 0f);
                break;

                case GameModel.Direction.Left:
                    cachedGameModel.flipSplite(true);
                    cachedAnimator.Play(animWait.Item1, -1, 0f);
                break;

                case GameModel.Direction.Up:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(animWait.Item2, -1, 0f);
                break;

                case GameModel.Direction.Down:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(animWait.Item3, -1, 0f);
                break;
            }
        }

        private void setAnimationLoop()
        {
            switch((GameModel.Direction) dir)
            {
                case GameModel.Direction.Right:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(animJump.Item1, -1, 0f);
                break;

                case GameModel.Direction.Left:
                    cachedGameModel.flipSplite(true);
                    cachedAnimator.Play(animJump.Item1, -1, 0f);
                break;

                case GameModel.Direction.Up:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(animJump.Item2, -1, 0f);
                break;

                case GameModel.Direction.Down:
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(animJump.Item3, -1, 0f);
                break;
            }
        }

        public override void update()
        {
            base.update();
            pathTimer += deltaTime;
            if(pathTimer >= PathUpdateTime)
            {
                // Subtracting keeps the leftover, e.g. 61.5 becomes 1.5, so refreshes stay on a
                // 60-unit cadence.
                pathTimer -= PathUpdateTime;
                cachedEnemy.updatePathDestination();
            }

            if(routine == 0)
            {
                timer += deltaTime;
                if(timer >= 6f)
                {
                    timer = 0f;
                    setAnimationLoop();
                    routine = 1;
                }
            }
            else
            {
                // Facing is only re-read after the clip ends, so the sprite keeps one direction
                // for the whole hop.
                cachedEnemy.moveDeltaDirection(cachedEnemy.moveDirection);
                cachedEnemy.updatePath();
                if(isAnimationFinished())
                {
                    // updatePathDirection runs before getDirection, so the facing read for the
                    // wait pose reflects the new path direction.
                    cachedEnemy.updatePathDirection();
                    dir = (int) cachedEnemy.getDirection();
                    setAnimation();
                    routine = 0;
                }
            }

            // Checked in both phases, so the action can end mid-hop.
            if(cachedEnemy.targetPos.lengthXYSq(cachedEnemy.position) <= range)
            {
                isFinished = true;
            }
        }
    }
}
