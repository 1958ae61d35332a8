/*
 * Moves a given shuriken into place and raises a barrier from it in three timed phases. First it
 * eases from its current position to the target over 30 frame units. It then holds for 60, calls
 * createBarrier, and waits another 30 before finishing. rno tracks the phase, and timer restarts
 * at each step.
 */
using app.character;
using app.gamemodel;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class Barrier : Action
    {
        private Vector3 position { get; set; }

        private EnemyShuriken shuriken { get; set; }

        private int rno;

        private Vector3 original;

        private float timer;
        
        private const float LerpTime = 30f;

        private const float Wait = 60f;

        private const float Finish = 30f;

        public Barrier(Vector3 position, EnemyShuriken shuriken)
        {
            this.position = position;
            this.shuriken = shuriken;
        }

        public override void start()
        {
            base.start();
            rno = 0;
            original = shuriken.position;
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
                        // Snapping closes any gap the eased lerp leaves before its last frame.
                        shuriken.position = position;
                        timer = 0f;
                        ++rno;
                    }
                    else
                    {
                        shuriken.position = Vector3.Lerp(original, position, (timer / LerpTime).easingLerp(EasingLerps.EasingInOutType.EaseInOut));
                    }
                    break;

                case 1:
                    timer += deltaTime;
                    if(timer >= Wait)
                    {
                        // The barrier request goes out once, on the frame the hold ends.
                        shuriken.createBarrier();
                        timer = 0f;
                        ++rno;
                    }
                    break;

                case 2:
                    timer += deltaTime;
                    if(timer >= Finish)
                    {
                        isFinished = true;
                    }
                    break;
            }
        }
    }
}
