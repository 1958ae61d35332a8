/*
 * An always-on action that sets the player's afterimage timing and fade. It turns the afterimage
 * on at start and off at end.
 */
using UnityEngine;
using app.character.action;

namespace app.player.action
{
    public class AfterImage : Action
    {
        private float timing { get; set; } = 4.0f;

        private float fade { get; set; } = 10.0f;

        public AfterImage(float timing = 4.0f, float fade = 10.0f)
        {
            base.always = true;
            this.timing = timing;
            this.fade = fade;
        }

        public override void start()
        {
            base.start();
            // Finishes immediately. The afterimage stays requested until end clears it.
            isFinished = true;

            cachedPlayer.cachedAfterImage.Timing = timing;
            cachedPlayer.cachedAfterImage.Fade = fade;

            cachedPlayer.reqAfterImage = true;
        }

        public override void end()
        {
            cachedPlayer.reqAfterImage = false;
            base.end();
        }
    }
}
