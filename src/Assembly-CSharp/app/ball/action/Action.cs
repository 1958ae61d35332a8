/*
 * Base for ball actions: after the enemy base start, it casts the cached enemy to EnemyBall so
 * subclasses can use cachedBall.
 */
using System;
using UnityEngine;

namespace app.ball.action {
	public class Action : app.enemy.action.Action {
		protected EnemyBall cachedBall {
			get;
			set;
		}

		public override void start() {
			base.start();
			cachedBall = (EnemyBall)cachedEnemy;
		}
	}
}
