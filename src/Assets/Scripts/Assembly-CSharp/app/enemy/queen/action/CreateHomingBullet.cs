/*
 * Walks a shuriken through a list of points. At each point it eases in over 30 frame units, holds
 * 60, then fires one homing bullet aimed at the player's current position. It finishes after the
 * bullet at the last point, and the first leg starts wherever the shuriken stood at start.
 */
using app.manager;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class CreateHomingBullet : Action
    {
        private Vector3[] positions { get; set; }

        private int index { get; set; }

        private int rno { get; set; }

        private EnemyShuriken shuriken { get; set; }

        private float timer { get; set; }

        private Vector3 oldPosition { get; set; }

        private const float LerpTime = 30f;

        private const float IdleTime = 60f;

        public CreateHomingBullet(Vector3[] positions, EnemyShuriken shuriken)
        {
            this.positions = positions;
            this.shuriken = shuriken;
        }

        public override void start()
        {
            base.start();
            index = 0;
            rno = 0;
            // Starting at 1 makes the first leg one unit shorter than later ones, which restart
            // from 0.
            timer = 1f;
            oldPosition = shuriken.position;
        }

        public override void update()
        {
            base.update();
            switch(rno)
            {
                case 0:
                    // positions needs at least one entry; index is checked right after each
                    // increment, so it never reads past the end.
                    Vector3 position = positions[index];
                    timer += deltaTime;
                    if(timer >= LerpTime)
                    {
                        ++rno;
                        shuriken.position = position;
                        timer = 0f;
                    }
                    else
                    {
                        shuriken.position = Vector3.Lerp(oldPosition, position, 
                            (timer / LerpTime).easingLerp(EasingLerps.EasingInOutType.EaseInOut));
                    }
                break;

                case 1:
                    timer += deltaTime;
                    if(timer >= IdleTime)
                    {
                        var p = shuriken.position;
                        // Aim is fixed at firing time, from the shuriken toward the player, as a
                        // radian angle from radZ.
                        var dir = (app.manager.GameManager.player.position - p).radZ();
                        cachedQueen.requestHomingBullet(p, dir);
                        SEManager.Instance.RequestSE(3, 8);
                        // The next leg starts from the point just reached, which the snap above
                        // made exact.
                        oldPosition = positions[index];
                        ++index;
                        if(index >= positions.Length)
                        {
                            isFinished = true;
                        }
                        else
                        {
                            rno = 0;
                            timer = 0f;
                        }
                    }
                break;
            }
        }
    }
}
