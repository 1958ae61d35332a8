/*
 * Runs a Straight flight of 3 blocks at speed 0.2 blocks with collision 1 active, and kills the
 * bullet when the flight finishes. Awake also sets destroyOnAttackHit, and start gives the sprite
 * a fixed tint.
 */
using app.bullet.action;
using app.gamemodel;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletWave : Bullet
    {
        public enum BWState
        {
            Loop,
        }

        /// <summary>
        /// Shared by every BulletWave; createStateHash fills it through ref.
        /// </summary>
        private static int[] stateHashes;

        protected override void Awake()
        {
            base.Awake();

            createStateHash<BWState>(ref stateHashes, -1);
            var createSequence =  createState((int) BWState.Loop)
                .add(new Straight{
                    distance = 3.0f.block(),
                    speed = 0.2f.block()});
            
            createSequence.add(new RequestCollision(1) {always = true}).addThinkFinishedEvent(()=>
            {
                kill();
            });
            
            destroyOnAttackHit = true;
        }

        protected override void start()
        {
            base.start();

            cachedSprite.color = new Color(0.533f,0.975f,1.0f,1.0f);
            setState(BWState.Loop, true);
        }
    }
}
