/*
 * Casts the cached enemy to EnemyQueen on start; the cast throws for any other enemy type.
 */
using app.character;

namespace app.enemy.queen.action
{
    public class Action : app.enemy.action.Action
    {
        protected EnemyQueen cachedQueen { get; set; }

        public override void start()
        {
            base.start();
            cachedQueen = (EnemyQueen) cachedEnemy;
        }
    }
}
