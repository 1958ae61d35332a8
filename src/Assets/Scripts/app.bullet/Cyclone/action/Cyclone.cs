/*
 * Pulls nearby ordinary enemies toward the bullet on each update: enemies in EnemyManager's list
 * that are not player-category, boss, elite or trap, have a DefaultWeight from 0 to 999, and have
 * a centre within 96 units in XY move one unit per unit of deltaTime along the normalized
 * direction to the bullet's centre.
 */
using app.bullet.action;
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using UnityEngine;

namespace app.bullet.cyclone.action
{
    public class Cyclone : BulletAction
    {
        public override void update()
        {
            base.update();
            
            var enemies = EnemyManager.Instance.enemyWorks;
            foreach (var enemy in enemies )
            {
                if(enemy.category == GameModel.Category.Player) continue;
                if (enemy.isBoss) continue;
                if (enemy.isElite) continue;
                if (enemy.isTrap) continue;
                if (enemy.param.DefaultWeight < 0) continue;
                if (enemy.param.DefaultWeight >= 1000) continue;
                
                var dir = cachedBullet.cog - enemy.cog;
                if (dir.magnitudeXYSQ() > 96 * 96) continue;
                
                dir = dir.normalized;
                enemy.move(dir.x * deltaTime,dir.y * deltaTime);
            }   
        }
    }
}
