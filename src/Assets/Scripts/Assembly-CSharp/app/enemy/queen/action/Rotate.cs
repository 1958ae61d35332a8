/*
 * Swings a shuriken around a moving centre in three phases. It first eases over 30 frame units to
 * a point 96 units from p0 at angle offset, then holds 60. For the next 180 units it orbits at
 * that distance while the centre travels from p0 to p1 via Math.lerpSin. The queen's accel is
 * called on every update in all phases, and reverse flips the orbit direction.
 */
using app.character;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class Rotate : Action
    {
        private Vector3 p0 { get; set; }

        private Vector3 p1 { get; set; }

        private Vector3 startPosition { get; set; }

        private EnemyShuriken shuriken { get; set; }

        private float offset { get; set; }

        private float rotation { get; set; }

        private bool reverse { get; set; }

        private Vector3 target;

        private int rno;

        private float timer;

        private const float LerpTime = 30f;

        private const float Wait = 60f;

        private const float Finish = 180f;

        private const float Distance = 64f + 32f;

        private const float Speed = 0.06f;

        public Rotate(Vector3 p0, Vector3 p1, float offset, EnemyShuriken shuriken, bool reverse)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.offset = offset;
            this.shuriken = shuriken;
            this.reverse = reverse;
        }

        public override void start()
        {
            base.start();
            rno = 0;
            startPosition = shuriken.position;
            // Only x and y are assigned; target.z stays at its field default of 0.
            target.x = p0.x + offset.cos() * Distance;
            target.y = p0.y + offset.sin() * Distance;
            timer = 0f;
            // The orbit angle continues from the angle used for the approach point.
            rotation = offset;
        }

        public override void update()
        {
            base.update();
            cachedQueen.accel();

            switch(rno)
            {
                case 0:
                    timer += deltaTime;
                    if(timer >= LerpTime)
                    {
                        shuriken.position = target;
                        timer = 0f;
                        ++rno;
                    }
                    else
                    {
                        shuriken.position = Vector3.Lerp(startPosition, target, (timer / LerpTime).easingLerp(EasingLerps.EasingInOutType.EaseInOut));
                    }
                    break;

                case 1:
                    timer += deltaTime;
                    if(timer >= Wait)
                    {
                        timer = 0f;
                        ++rno;
                    }
                    break;

                case 2:
                    timer += deltaTime;
                    if(reverse)
                    {
                        rotation -= Speed * deltaTime;
                    }
                    else
                    {
                        // 0.06 rad per unit over 180 units adds 10.8 rad, about 1.7 turns.
                        rotation += Speed * deltaTime;
                    }

                    if(timer >= Finish)
                    {
                        isFinished = true;
                    }
                    else
                    {
                        var p = Math.lerpSin(p0, p1, timer / Finish);
                        p.x += Distance * rotation.cos();
                        p.y += Distance * rotation.sin();

                        // The collider request is repeated on every orbit frame.
                        shuriken.requestCollider(2);
                        shuriken.position = p;
                    }
                    break;
            }
        }
    }
}
