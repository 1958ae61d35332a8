/*
 * Base for enemy actions that caches the owner as an Enemy on start, or null if it is not one.
 */
using app.character;
using UnityEngine;

namespace app.enemy.action
{
    public class Action : app.character.action.Action
    {
        protected Enemy cachedEnemy { get; set; }

        public override void start()
        {
            base.start();
            cachedEnemy = cachedCharacter as Enemy;
        }
    }
}
