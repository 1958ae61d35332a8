/*
 * Marks itself finished at once, but since always is set, it sets the player's counter flag on
 * each update it receives.
 */
using UnityEngine;

namespace app.player.action
{
    public class Counter : Action
    {
        public override void start()
        {
            base.start();
            isFinished = true;
            base.always = true;
        }

        public override void update()
        {
            base.update();
            cachedPlayer.counter = true;
        }
    }
}
