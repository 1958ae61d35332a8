/*
 * Circles an enemy around the point where the action started, at the given radius; it never sets
 * isFinished, so something else must end it. Each frame the orbit angle advances and the enemy
 * moves at most speed units toward the matching point on the circle, snapping onto it when close
 * enough. Facing animation follows the enemy's direction from a (right, up, down) tuple, with left
 * mirroring right.
 */
using app.character;
using app.gamemodel;
using UnityEngine;

namespace app.enemy.action
{
    public class MoveCirculer : Action
    {
        private GameModel.Direction dir { get; set; }

        private int right { get; set; }

        private int up { get; set; }

        private int down { get; set; }

        private float speed { get; set; } = 2f;

        private Vector3 initPos { get; set; }

        private float angle { get; set; }

        private float radius { get; set; }

        public MoveCirculer((int, int, int) animation, float rad = 64f)
        {
            right = animation.Item1;
            up    = animation.Item2;
            down  = animation.Item3;

            // Random start phase in radians, between -π and π.
            angle = Random.Range(-1f.pi(), 1f.pi());

            radius = rad;
        }

        public override void start()
        {
            base.start();
            dir = cachedGameModel.getDirection();
            setAnimation();
            initPos = cachedGameModel.position;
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
                    cachedGameModel.flipSplite(false);
                    cachedAnimator.Play(up, -1, 0f);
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
            // 0.02 rad per deltaTime unit makes a full turn in about 314 units; at radius 64 the
            // orbit point moves about 1.28 units per unit, below speed 2, so once caught the enemy
            // keeps pace.
            angle += deltaTime * 0.02f;
            angle = angle.normalizeRad();
            float x = radius * angle.cos();
            float y = radius * angle.sin();
            var v = initPos;
            v.x += x;
            v.y += y;

            var m = v - cachedGameModel.position;
            float mv = speed * deltaTime;
            // Squared lengths avoid a square root; with speed 2 and deltaTime 1, a point within 2
            // units is snapped to and the heading set along the circle's tangent.
            if(m.magnitudeXYSQ() <= mv.sq())
            {
                cachedGameModel.position = v;
                cachedGameModel.moveDirection = (angle + (Mathf.PI * 0.5f)).normalizeRad();
            }
            else
            {
                // Heading here is the angle of the orbit point from the centre, not the bearing of
                // the step taken.
                cachedGameModel.moveDirection = Mathf.Atan2(y, x);
                cachedGameModel.position += m.normalized * mv;
            }
        }
    }
}
