/*
 * Triggers the player's attack animation once at start and finishes immediately.
 */
namespace app.player.action
{
    public class AttackAnimation : Action
    {
        public override void start()
        {
            base.start();
            cachedPlayer.setAttackAnimation();
            isFinished = true;
        }
    }
}
