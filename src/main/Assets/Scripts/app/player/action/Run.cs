/*
 * Picks a run animation from the character's move direction on every update, using eight 45-degree
 * sectors in radians. Left and right share the RunR, RunBR and RunFR clips. RunB plays around +90
 * degrees and RunF around -90 degrees. This derives from the general character action, not the
 * player one.
 */
using UnityEngine;
using UniRx;

namespace app.player.action
{
    public class Run : app.character.action.Action
    {
        public override void update()
        {
            base.update();
            float moveDirection = cachedCharacter.moveDirection.normalizeRad();

            // Sector edges match more than one test, and the first test wins. For example, 0.125π
            // picks RunR and 0.3π picks RunBR. An angle beyond ±0.875π, such as π, falls through
            // to the final RunR.
            if (moveDirection <= 0.125f.pi() && moveDirection >= -0.125f.pi())
            {
                cachedAnimator.Play("RunR");
            }
            else
            if (moveDirection >= 0.125f.pi() && moveDirection <= 0.375f.pi())
            {
                cachedAnimator.Play("RunBR");
            }
            else
            if (moveDirection >= 0.375f.pi() && moveDirection <= 0.625f.pi())
            {
                cachedAnimator.Play("RunB");
            }
            else
            if (moveDirection >= 0.625f.pi() && moveDirection <= 0.875f.pi())
            {
                cachedAnimator.Play("RunBR");
            }
            else
            if (moveDirection >= -0.375f.pi() && moveDirection <= -0.125f.pi())
            {
                cachedAnimator.Play("RunFR");
            }
            else
            if (moveDirection >= -0.625f.pi() && moveDirection <= -0.375f.pi())
            {
                cachedAnimator.Play("RunF");
            }
            else
            if (moveDirection >= -0.875f.pi() && moveDirection <= -0.625f.pi())
            {
                cachedAnimator.Play("RunFR");
            }
            else
            {
                cachedAnimator.Play("RunR");
            }
        }
    }
}
