/*
 * Drives a tornado bullet through Start, Loop and Erase states while pulling the player toward it.
 * Start raises force through addForce, Loop holds it and keeps collision 6 active, and Erase
 * lowers it through subForce before the kill. Update reads force every frame to decide how hard to
 * move the player. It also turns the first particle object around the Y axis by 10 per unit of
 * deltaTime.
 */
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletTornade : Bullet
    {
        private float force
        {
            get;
            set;
        }

        private float rotationY
        {
            get;
            set;
        } = 0.0f;
        
        protected override void Awake()
        {
            base.Awake();
            
            createStateList<State>(-1);

            createState((int)State.Start)
                .addThinkEvent(addForce)
                .add(new Timer(120))
                .add(new RequestSERepeat(0, 0, 20.0f))
                .add(new RequestEffect(0, false))
                .addThinkFinishedEvent(()=>setState(State.Loop));


            createState((int)State.Loop)
                .add(new Timer(180))
                .add(new RequestSERepeat(0, 0, 20.0f))
                .add(new RequestCollision(6){always = true})
                .addThinkFinishedEvent(()=>setState(State.Erase));
            createState((int)State.Erase)
                .addThinkEvent(subForce)
                .add(new Timer(180))
                .addThinkFinishedEvent(kill);
        }

        /// <summary>
        /// Rate per unit of deltaTime used by addForce and subForce; subclasses overwrite these in
        /// Awake. At 0.025, force climbs from 0 to its cap of 1 after 40 units of deltaTime.
        /// </summary>
        protected float addSpeed { get; set; } = 0.025f;
        
        protected float subSpeed { get; set; } = 0.025f;
        
        protected void addForce()
        {
            force = (force + deltaTime * addSpeed).min(1.0f);
        }

        protected void subForce()
        {
            force = (force - deltaTime*subSpeed).max(0);
        }

        public enum State
        {
            Start,
            Loop,
            Erase,
        }

        protected override void start()
        {
            base.start();
            
            setState(State.Start);

            force = 0.0f;
            rotationY = 0.0f;
        }

        protected override void Update()
        {
            base.Update();

            rotationY += deltaTime * 10;
            if (ParticleObject.Length > 0 && ParticleObject[0] != null)
            {
                ParticleObject[0].transform.rotation = Quaternion.Euler(0.0f,rotationY, 0.0f);
            }

            // Zero force means no pull, and start sets force to 0. So the player is not moved
            // until addForce has run.
            if (force <= 0) return;
            
            var player = GameManager.player;
            var v = this.position - player.position;
            var m = v.magnitudeXY();
            if (m > 128) return;

            // The pull grows with distance up to the 128 cutoff: force 1 at distance 64 gives fm =
            // 0.5. Because v points from the player to the bullet, the player is moved toward the
            // tornado.
            var fm = force * (m / 128.0f);
            var d = v.normalized;
            player.moveDelta(d.x * fm, d.y * fm);
        }
    }
}
