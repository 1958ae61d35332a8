/*
 * Runs a one-shot bullet through a single Loop state: it waits, requests collision 5, shakes the
 * camera, waits again, hides its sprite, waits a last time and then kills itself. Each time an
 * instance is enabled, it takes its sprite from a counter that all instances share.
 */
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletThunderRuneArts : Bullet
    {
        /// <summary>
        /// Static, so it is shared by every instance. Successive enables across bullets take
        /// sprites 0, 1, 2, 0 and so on, which means Sprites needs at least three entries.
        /// </summary>
        private static int index;
        [SerializeField]
        private Sprite[] Sprites;
        
        
        public enum BAState
        {
            Loop,
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            createStateList<BAState>(-1);

            var summonState = new Sequence().add(new Timer(10), false)
                .add(new RequestCollision(5), false)
                .add(new RequestCameraShake(2.5f, 0.2f), true)
                .add(new Timer(4), false)
                .add(new HideSprite(true), false)
                .add(new Timer(20.0F), false);
            
            createState((int)BAState.Loop)
                .add(summonState)
                .addThinkFinishedEvent(()=>kill());
           
        }

        private void OnEnable()
        {
            
            cachedSprite.sprite = this.Sprites[index++];
            if (index >= 3)
            {
                index = 0;
            }
            
        }

        protected override void start()
        {
            base.start();
            
            setState(BAState.Loop);
            rotationZ = 0;
        }
    }
}
