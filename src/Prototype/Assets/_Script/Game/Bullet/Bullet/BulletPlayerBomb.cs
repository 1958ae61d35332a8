/*
 * Builds a player bomb from the older action list: a sound alongside a timer of 4, then a
 * collision, a timer of 16 and KillOld, added in that order.
 */
using DG.Tweening;
using UnityEngine;

using app.bullet.action;
using app.bullet;
using Collision = app.bullet.action.Collision;



namespace app.bullet
{
	public class BulletPlayerBomb : Bullet
	{

        protected override void setupActions()
        {
            base.setupActions();

            addBulletAtion(
                new ActionContainer()
                      .add(new RequestSE(2, 0))
                      .add(new Timer(){maxTime = 4.0f})
                      );
            addBulletAtion(new Collision());
            addBulletAtion(new Timer(){maxTime = 16.0f});
            addBulletAtion(new KillOld());
        }

	}
}
