/*
 * Fires count single bullets from the queen on the same rhythm as the moving version, but moves
 * nothing: a 30-unit lead, then a 60-unit hold before each shot.
 */
using app.manager;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class CreateHomingBulletHead : Action
    {        
        private const float LerpTime = 30f;

        private const float IdleTime = 60f;

        private int count { get; set; }

        public CreateHomingBulletHead(int count)
        {
            this.count = count;
        }

        private int index { get; set; }

        private int rno { get; set; }

        private float timer { get; set; }

        public override void start()
        {
            base.start();
            index = 0;
            rno = 0;
            // Starting at 1 makes the first cycle 29 plus 60 units; later ones take 90.
            timer = 1f;
        }

        public override void update()
        {
            base.update();
            switch(rno)
            {
                case 0:
                    timer += deltaTime;
                    if(timer >= LerpTime)
                    {
                        ++rno;
                        timer = 0f;
                    }
                break;

                case 1:
                    timer += deltaTime;
                    if(timer >= IdleTime)
                    {
                        cachedQueen.createSingleBullet();
                        ++index;
                        // Checked after the increment, so a count of 0 or less still fires one
                        // bullet before finishing.
                        if(index >= count)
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
