/*
 * Moves an enemy toward its target each frame through the enemy's own chase routine, finishing
 * once within range, optionally gated by customCondition. The facing animation comes from a
 * (right, up, down) tuple, with left playing the right clip mirrored. singleAnimation limits
 * facing to left and right through getDirection2, and noAnimation skips animation entirely. Pets
 * in the Trace state also give up after 600 frame units.
 */
using System;
using app.character;
using app.gamemodel;
using UnityEngine;

namespace app.enemy.action
{
    public class Chase : Action
    {
        private int dir { get; set; }

        private int right { get; set; }

        private int up { get; set; }

        private int down { get; set; }

        private float range { get; set; }

        public bool singleAnimation { get; set; }

        public bool noAnimation { get; set; }

        public Func<bool> customCondition { get; set; }

        private float timelimit { get; set; }

        public Chase((int, int, int) animation, float r = 32f)
        {
            // range holds the squared radius to match lengthXYSq, e.g. r 32 gives 1024; a negative
            // r stores -1, which no squared distance can reach, so only the pet timeout can end
            // the chase.
            if(r >= 0f)
            {
                range = r.sq();
            }
            else
            {
                range = -1f;
            }

            right = animation.Item1;
            up    = animation.Item2;
            down  = animation.Item3;
        }

        public override void start()
        {
            base.start();
            if(singleAnimation)
            {
                dir = (int) cachedEnemy.getDirection2();
            }
            else
            {
                dir = (int) cachedEnemy.getDirection();
            }
            setAnimation();

            timelimit = 600f;
        }

        private void setAnimation()
        {
            if(noAnimation)
            {
                return;
            }

            if(singleAnimation)
            {
                switch((GameModel.Direction2) dir)
                {
                    case GameModel.Direction2.Left:
                        cachedGameModel.flipSplite(true);
                        cachedAnimator.Play(right, -1, 0f);
                    break;

                    case GameModel.Direction2.Right:
                        cachedGameModel.flipSplite(false);
                        cachedAnimator.Play(right, -1, 0f);
                    break;
                }
            }
            else
            {
                switch((GameModel.Direction) dir)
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
                        cachedGameModel.flipSplite(false);
                        cachedAnimator.Play(up, -1, 0f);
                    break;

                    case GameModel.Direction.Down:
                        cachedGameModel.flipSplite(false);
                        cachedAnimator.Play(down, -1, 0f);
                    break;
                }
            }
        }

        public override void update()
        {
            base.update();
            int d = 0;
            if(singleAnimation)
            {
                d = (int) cachedEnemy.getDirection2();
            }
            else
            {
                d = (int) cachedEnemy.getDirection();
            }

            // Play restarts the clip from time 0, so it is called only when facing changes;
            // calling it every frame would hold the clip on its first frame.
            if(dir != d)
            {
                dir = d;
                setAnimation();
            }

            cachedEnemy.chase();

            if(cachedEnemy.targetPos.lengthXYSq(cachedEnemy.position) <= range)
            {
                if(customCondition != null)
                {
                    // Inside range, a custom condition returning false keeps the chase going, and
                    // it is asked again next frame.
                    if(customCondition())
                    {
                        isFinished = true;
                    }
                }
                else
                {
                    isFinished = true;
                }
            }
            // The timeout ticks only while the pet is tracing, so other states never expire this
            // way.
            if(cachedEnemy.isPet && cachedEnemy.petState == Enemy.PetState.Trace)
            {
                timelimit -= deltaTime;
                if(timelimit <= 0f)
                {
                    isFinished = true;
                }
            }
        }
    }
}
