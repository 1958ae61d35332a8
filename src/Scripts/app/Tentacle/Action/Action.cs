/*
 * Base for tentacle actions: start casts cachedEnemy to EnemyTentacle so subclasses can use
 * cachedTentacle after calling base.start.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.tentacle.action
{
    class Action : app.enemy.action.Action
    {
        protected EnemyTentacle cachedTentacle { get; set; }

        public override void start()
        {
            base.start();
            cachedTentacle = (EnemyTentacle)cachedEnemy;
        }
    }
}
