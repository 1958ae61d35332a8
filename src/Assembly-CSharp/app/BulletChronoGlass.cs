/*
 * An enemy-category gimmick that waits in Loop with collision always requested. A hit from a
 * player-owned attack that is not a JustGuard switches it to Explode. Explode adds 100 bullet time
 * to the player, plays a sound, hides the sprite, shows an effect, waits 60 and then kills itself.
 */
using System;
using app.gamemodel.action;
using app.manager;

namespace app
{
    public class BulletChronoGlass : Gimmick
    {
        public enum BAState
        {
            Loop,

            Explode
        }

        protected override void Awake()
        {
            base.Awake();
            localCategory = GameModel.Category.Enemy;
            this.createStateList<BAState>();
            createState((int)BAState.Loop).
                add(new RequestCollision()
                {
                    always = true,
                    noWaitFinish = true
                });
            createState((int)BAState.Explode).
                add(this.addChronoGauge).
                add(new RequestSE(0, 0, -1f)).
                add(new HideSprite(true)).
                add(new RequestEffect()).
                add(new Timer(60)).
                addThinkFinishedEvent(() =>
            {
                this.kill();
            });
        }

        private void addChronoGauge()
        {
            GameManager.player.addBulletTimeDirect(100);
        }

        protected override void start()
        {
            base.start();
            setState(BAState.Loop, false);
        }

        /// <summary>
        /// Only hits that pass both checks reach the base damage handling and trigger the
        /// explosion; others are ignored entirely.
        /// </summary>
        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            if(data.coll.hasAttribute(CollisionData.Attribute.JustGuard))
            {
                return;
            }
            if(owner.category != GameModel.Category.Player)
            {
                return;
            }
            base.onDamageHit(data, owner, partsID);
            this.setState(BAState.Explode, false);
        }
    }
}
