/*
 * Keeps targetPos on its owner's cog while the Orbital action runs with Resource's speed and
 * radius, with a collision active. The Loop state either times out after Resource.Life or never
 * ends. finish ends the bullet, either through an End state with effect and sound or by kill. It
 * is reached when Loop finishes, when the bullet takes damage, or when the owner is null.
 */
using UnityEngine;

using app.gamemodel.action;
using app.gamemodel;
using app.bullet;



namespace app.bullet
{
	public class BulletOrbital : Bullet
	{
        [SerializeField]
        private BulletOrbitalParameterResource Resource;

        protected override void Awake()
        {
            base.Awake();

            createStateList<BAState>(-1);

            var State = createState((int)BAState.Loop)
                .add(new HideSprite(false))
                .add(new app.bullet.action.Orbital(Resource.Speed,Resource.Radius.block()))
                .add(new RequestCollision(Resource.CollisionID){always = true})
                .addThinkFinishedEvent (finish);

            // A Life of 0 or less means the orbit never times out on its own.
            if (Resource.Life  > 0)
            {
                State.add(new Timer(Resource.Life));
            }
            else
            {
                State.add(new Endless());
            }
            
            // A negative DamageCollisionID skips the second collision.
            if(Resource.DamageCollisionID>=0)
            {
                State.add(new RequestCollision(Resource.DamageCollisionID){always = true});
            }

            if(Resource.FinishEffect >=0 )
            {
                createState((int)BAState.End)
                    .add(new HideSprite(true))
                    .add(new RequestEffect(Resource.FinishEffect, false){waitFinish = true})
                    .add(new RequestSE(Resource.FinishSETable,Resource.FinishSE))
                    .addThinkFinishedEvent(kill);
            }
        }

       
        void finish()
        {
            // Matches Awake: the End state exists only when FinishEffect is 0 or more.
            if (Resource.FinishEffect >= 0)
            {
                setState((int)BAState.End);
            }
            else
            {
                kill();
            }
        }
        
        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            base.onDamageHit(data, owner, partsID);
            finish();
        }
        
        protected override void start()
        {
            base.start();

            rotationZ = 0.0f;
            
            setState((int)BAState.Loop);
        }

        protected override void Update()
        {
            if(owner == null)
            {
                finish();
            }else
            {
                // Set before base.Update, so base.Update sees the owner's position for this frame.
                this.targetPos = owner.cog;
            }

            base.Update();
        }

        public enum BAState
        {
            Loop,
            End,
        }

       
	}
}
