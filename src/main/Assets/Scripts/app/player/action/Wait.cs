/*
 * Uses the same eight-sector choice as Run, but with Wait clips, and only once at start. The idle
 * pose keeps the facing it had when the action began.
 */
using UnityEngine;

namespace app.player.action
{
    public class Wait : app.character.action.Action
    {
        public override void start()
        {
            base.start();
            float moveDirection = cachedCharacter.moveDirection.normalizeRad();

            // For example, -0.5π selects WaitF. Exactly -0.375π matches the earlier WaitFR test
            // first.
            if (moveDirection <= 0.125f.pi() && moveDirection >= -0.125f.pi())
            {
                cachedAnimator.Play("WaitR");
            }
            else if (moveDirection >= 0.125f.pi() && moveDirection <= 0.375f.pi())
            {
                cachedAnimator.Play("WaitBR");
            }
            else if (moveDirection >= 0.375f.pi() && moveDirection <= 0.625f.pi())
            {
                cachedAnimator.Play("WaitB");
            }
            else if (moveDirection >= 0.625f.pi() && moveDirection <= 0.875f.pi())
            {
                cachedAnimator.Play("WaitBR");
            }
            else if (moveDirection >= -0.375f.pi() && moveDirection <= -0.125f.pi())
            {
                cachedAnimator.Play("WaitFR");
            }
            else if (moveDirection >= -0.625f.pi() && moveDirection <= -0.375f.pi())
            {
                cachedAnimator.Play("WaitF");
            }
            else if (moveDirection >= -0.875f.pi() && moveDirection <= -0.625f.pi())
            {
                cachedAnimator.Play("WaitFR");
            }
            else
            {
                cachedAnimator.Play("WaitR");
            }
        }
    }
}
