/*
 * Moves a stinger in three stages, and each stage's finish event starts the next. Start turns the
 * transform toward moveDirection, runs LerpPosition for 60 and a timer of 80 (4/3 × 60). Loop runs
 * MoveAcceleration with collision 5 active. Erase hides the sprite, stops effect 0 and waits 60
 * before the kill.
 */
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletStinger : Bullet
    {
        public int index
        {
            get;
            set;
        }

        public enum BAState
        {
            Start,
            Loop,
            Erase,
        }

        protected override void Awake()
        {
            base.Awake();
            
            createStateList<BAState>(-1);

            var State0 = createState((int)BAState.Start)
                .addSetupEvent(() =>
                {
                    // Runs as the Start state is set up, so the sprite faces whatever
                    // moveDirection holds at that moment. deg converts it for Quaternion.Euler,
                    // which takes degrees.
                    transform.rotation = Quaternion.Euler(0,0,moveDirection.deg());
                }).add(new LerpPosition(1.0f*60)).add(new Timer(4.0f/3.0f*60.0f))
                .addThinkFinishedEvent(() =>
                {
                    this.setState(BAState.Loop);
                });
            createState((int)BAState.Loop)
                .add(new MoveAcceleration(0.1f, 10.0f, 12.0f.block()))
                .add(new RequestCollision(5){always = true})
                .addThinkFinishedEvent(onFinished);

            createState((int)BAState.Erase)
                .add(new Sequence()
                    .add(new HideSprite(true),false)
                    .add(new StopEffect(0),false)
                    .add(new Timer(60),false))
                .addThinkFinishedEvent(()=>
            {
                kill();
            });
        }

        private void onFinished()
        {
            // Reached when Loop finishes; the fade in Erase replaces an instant kill.
            setState((int)BAState.Erase, false);
        }

        protected override void start()
        {
            base.start();
            
            setState(BAState.Start, true);
        }
    }
}
