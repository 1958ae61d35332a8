/*
 * Walks the enemy toward targetPos each frame, mirroring the sprite when heading left, and
 * finishes when the squared distance is at most 32, about 5.7 units.
 */
using app.gamemodel.action;
using UnityEngine;

namespace app.enemy.action
{
    public class Move : Action
    {
        public override void update()
        {
            base.update();
            var target = (cachedEnemy.targetPos - cachedEnemy.position).normalized;
            cachedEnemy.moveAndSetDirection(target.x, target.y);
            cachedEnemy.flipSplite(!target.radZ().rangeRad(-0.5f.pi(), 0.5f.pi()));
            if(cachedEnemy.targetPos.lengthXYSq(cachedEnemy.position) <= 32f)
            {
                isFinished = true;
            }
        }
    }
}
