/*
 * Keeps BulletTornade's pull on the player but builds its own Start, Loop and Erase states after
 * base.Awake has built them. These add a scale that grows and then shrinks. The timer property
 * drives the scale: sizeup counts it up during Start and sizedown counts it down during Erase. The
 * local named State holds a state builder, which is why the enum is written as
 * BulletTornade.State.
 */
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletOldGodCyclone : BulletTornade
    {
        protected override void Awake()
        {
            base.Awake();
            createState((int)BulletTornade.State.Start)
                .addThinkEvent(addForce)
                .add(new GeneralEvent(){always = true, onUpdate = sizeup})
                .wait(SizeUp)
                .addThinkFinishedEvent(()=>setState(BulletTornade.State.Loop));

            var State = createState((int)BulletTornade.State.Loop);
            State.add(new Timer(120)).add(new RequestCommonSE(3, 14) {loopTimer = 20f, always = true});
            var one = State.add(new RequestCameraShake(1.5f, 0.2f) {always = true});
            one.add(new RequestCollision(1) {always = true})
                .addThinkFinishedEvent(()=>setState(BulletTornade.State.Erase));
            
            createState((int)BulletTornade.State.Erase)
                .addThinkEvent(subForce)
                .add(new GeneralEvent(){always = true, onUpdate = sizedown})
                .wait(SizeDown)
                .addThinkFinishedEvent(kill);

            // With 1/60 against a SizeUp of 60, and 1/30 against a SizeDown of 30, force and scale
            // both rise from 0 to 1 together and fall from 1 to 0 together.
            addSpeed = 1.0f / 60.0f;
            subSpeed = 1.0f / 30.0f;
        }

        public override void initialize()
        {
            base.initialize();
            
            transform.localScale = Vector3.zero;
            // Starting at zero scale and zero timer makes sizeup grow the cyclone from nothing.
            timer = 0.0f;
        }

        private const float SizeUp = 60.0f;
        
        private void sizeup()
        {
            // scale up small->normal
            timer += deltaTime;
            timer = timer.min(SizeUp);

            float n = timer / SizeUp;
            transform.localScale = new Vector3(n, n, 1);
        }

        private const float SizeDown = 30.0f;

        private void sizedown()
        {
            // After sizeup, timer sits at 60. Without this clamp, the first shrink frame would
            // give a scale of about 59/30, close to 2, instead of starting from 1.
            if (timer > SizeDown)
            {
                timer = SizeDown;
            }
            timer -= deltaTime;
            timer = timer.max(0);

            float n = timer / SizeDown;
            transform.localScale = new Vector3(n, n, 1);
        }

        private float timer
        {
            get;
            set;
        }
    }
}
