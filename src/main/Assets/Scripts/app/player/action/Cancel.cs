/*
 * A recovery window of duration units (16 by default), scaled by attack speed. During its last 8
 * units an A or B attack input is stored in yoyakuID, and then the action finishes.
 */
using UnityEngine;

namespace app.player.action
{
    public class Cancel : Action
    {
        private float duration { get; set; }

        private float timer { get; set; }

        public Cancel(float duration = 16.0f)
        {
            this.duration = duration;
        }

        public override void start()
        {
            base.start();
            timer = 0.0f;
        }

        public override void update()
        {
            base.update();
            // While timer is at most duration minus 8, only time advances. With duration 16, input
            // is ignored until timer passes 8.
            if (timer <= duration - 8.0f)
            {
                timer += deltaTime * cachedPlayer.getAttackSpeed();
                return;
            }
            else
            if (cachedPlayer.input.isAttackATrigger)
            {
                cachedPlayer.yoyakuID = 0;
            }
            else
            if (cachedPlayer.input.isAttackBTrigger)
            {
                cachedPlayer.yoyakuID = 1;
            }

            // Input keeps being stored on every update until timer reaches duration.
            if (timer >= duration)
            {
                isFinished = true;
            }

            timer += deltaTime * cachedPlayer.getAttackSpeed();
        }
    }
}
