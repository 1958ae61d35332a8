/*
 * Player-specific action base that caches the character as a Player at start. cachedPlayer is null
 * when the character is not a Player.
 */
namespace app.player.action
{
    public class Action : app.character.action.Action
    {
        protected Player cachedPlayer { get; set; }
        public override void start()
        {
            base.start();
            cachedPlayer = cachedCharacter as Player;
        }
    }
}
