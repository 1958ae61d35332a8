/*
 * Waits 40 in Init, then in Loop runs the SinCurve action with collision 1 active throughout. A
 * sequence inside Loop kills the bullet after a further wait of 300. A wall hit or an attack hit
 * kills it sooner.
 */
using app.gamemodel;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletSinCurve : Bullet
    {
        private enum State
        {
            Init,
            Loop,
        }
        
        protected override void Awake()
        {
            base.Awake();

            colliderID = -1;
            
            createStateList<State>(-1);

            var destroySequence = new Sequence().wait(300)
                .add(kill, false, false);
            createState((int)State.Init)
                .wait(40.0f)
                .addThinkFinishedEvent(() => setState(State.Loop));
            createState((int)State.Loop)
                .add(new RequestCollision(1){always = true})
                .add(new app.bullet.action.SinCurve())
                .add(destroySequence);

            // Needed for the WallHit status that Update checks each frame.
            checkWallHit = true;
        }
        
        protected override void start()
        {
            base.start();
            
            setState(State.Init, true);
        }

        protected override void Update()
        {
            base.Update();
            if (isBulletStatus(BulletStatus.WallHit))
            {
                this.kill();
            }           
        }

        protected override void onAttackHit(CollisionContoller.DamageData damage, CollisionData collision, GameModel model)
        {
            base.onAttackHit(damage, collision, model);
            // Kills after the base hit handling, so the first hit ends the bullet.
            kill();
        }

        public float amp { get; set; }
    }
}
