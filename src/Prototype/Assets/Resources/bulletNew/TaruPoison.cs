/*
 * Works like the explosive barrel but leaves a lingering hazard. A player hit arms it, and it then
 * grows and reddens through Setup. In Explode it keeps collision 1 active with an auto-stopping
 * effect for 3 × 60, then End waits 2 × 60 and kills it. Because it does not override onAttackHit,
 * the damage is left to the base class.
 */
using app.gamemodel;
using System;
using app.gamemodel.action;
using UnityEngine;
using action = app.gamemodel.action;

namespace app.bullet
{
    public class BulletTaruPoison : Gimmick
    {
        public enum BAState
        {
            Loop,
            Setup,
            Explode,
            End,
        }
        /// <summary>
        /// Shared by every instance; createStateHash fills it through ref.
        /// </summary>
        private static int[] stateHashes;
        
        private const float ExplodeTime = 60;

        private float timer { get; set; } = 0.0f;
        
        private Vector3 scale = Vector3.one;

        protected override void Awake()
        {
            base.Awake();

            localCategory = GameModel.Category.Enemy;

            createStateHash<BAState>(ref stateHashes, -1);
            createState((int)BAState.Loop).add(new RequestCollision(0){always = true, noWaitFinish = true});
            createState((int)BAState.Setup).add(new Endless()).addThinkEvent(updateSetup);
            var two = createState((int) BAState.Explode)
                .add(new HideSprite(true))
                .add(new RequestCollision(1){always = true});
            two.add(new RequestEffect(0){autoStop = true})
                .add(new RequestCommonSE(3, 5))
                .add(new Timer(3.0f*60.0f))
                .addThinkFinishedEvent(()=>
                {
                    setState(BAState.End);
                });

            createState((int) BAState.End)
                .add(new Timer(2*60.0f))
                .addThinkFinishedEvent(()=>kill());
        }

        private void updateSetup()
        {
            //setupからexplodeにステートを変える処理
            timer += deltaTime;
            // n is the armed fraction. After 60 units of deltaTime it reaches 1 and triggers
            // Explode before any further scaling.
            var n = timer / ExplodeTime;
            if (n >= 1.0f)
            {
                setState(BAState.Explode);
                return;
            }
            
            // The scale grows linearly to 1.5 at n = 1, while z keeps the 1 from Vector3.one.
            scale.x = 1.0f + n*0.5f;
            scale.y = 1.0f + n*0.5f;
            cachedSprite.color = Color.Lerp(Color.white,Color.red,n.easing(EasingLerps.EasingInOutType.Quart));
            cachedTransform.localScale = scale;
        }

        protected override void start()
        {
            base.start();
            
            setState(BAState.Loop);
        }

        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            // Only a player hit that is not a just guard arms the barrel and makes the player its
            // owner and category.
            if (data.coll.hasAttribute(CollisionData.Attribute.JustGuard)) return;
            if(owner.category != GameModel.Category.Player) return;
            
            base.onDamageHit(data, owner, partsID);

            setState(BAState.Setup);
            if (owner.category == GameModel.Category.Player)
            {
                localCategory = GameModel.Category.Player;
                this.owner = owner;
            }
        }
    }
}
