/*
 * Builds a falling spike from the older action list: a fall sound, a Drop to a random targetY, a
 * white-to-red colour animation, a timer of 60, then shadow release, collision, explosion sound,
 * animation and KillOld. The actions are added in that order. initialize requests the shadow that
 * ReleaseShadow later gives back.
 */
using app.gamemodel;
using app.manager;
using System;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;
using action = app.bullet.action;

namespace app.bullet
{
    public class BulletSpike : Bullet
    {
        public override void initialize()
        {
            base.initialize();
            
            requestShadow();
            shadow.setSize(0);
            shadow.setDrawPriority(-1);
        }

        protected override void setupActions()
        {
            base.setupActions();

            addBulletAtion(new action.RequestCommonSE(SEManager.SEType.Fall00));
            addBulletAtion(new action.Drop
            {
                targetY = UnityEngine.Random.Range(-4.0f.block(), -6.0f.block())
            });
            addBulletAtion(new action.ColorAnimation{sc = Color.white, ec = Color.red, always = true});
            addBulletAtion(new action.Timer{maxTime = 1.0f * 60.0F});
            addBulletAtion(new action.ReleaseShadow());
            addBulletAtion(new action.Collision());
            addBulletAtion(new action.RequestCommonSE(SEManager.SEType.Explode00));
            addBulletAtion(new action.RequestAnimation());
            addBulletAtion(new action.KillOld());
        }
    }
}
