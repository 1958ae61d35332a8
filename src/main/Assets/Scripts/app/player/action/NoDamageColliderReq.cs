/*
 * Sets the player's no-damage collider request on its first update and then finishes.
 */
using app.character.action;

namespace app.player.action
{
    public class NoDamageColliderReq : Action
    {
        public override void update()
        {
            base.update();
            cachedPlayer.isNoDamageColliderReq = true;
            this.isFinished = true;
        }
    }
}
