/*
 * Runs the Parabola action for Parameter.Duration at Parameter.Height, and then an Explode state.
 * Explode hides the sprite, plays effect 0 and the configured sound, requests the configured
 * collision and kills the bullet after 3 × 60. Every tunable value is read from Parameter in
 * Awake, so that field must be assigned by then.
 */
using app.gamemodel;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletParabola : Bullet
    {
        private enum BBState
        {
            Loop,
            Explode
        }
        
        [SerializeField]
        private BulletParabolaParameterResource Parameter;
        
        protected override void Awake()
        {
            base.Awake();

            createStateHash<BBState>(ref stateHashes, -1);
            createState((int)BBState.Loop)
                .add(new action.Parabola
                {
                    maxTime = Parameter.Duration,
                    maxHeight = Parameter.Height.block()
                })
                .addThinkFinishedEvent(() => setState(BBState.Explode));

            createState((int)BBState.Explode)
                .add(new Timer(3.0f * 60.0f))
                .add(new RequestEffect(0))
                .add(new HideSprite(true))
                .add(new RequestCommonSE(Parameter.SETable,Parameter.SEID))
                .add(new RequestCollision(Parameter.CollisionID))
                .addThinkFinishedEvent(() =>
            {
                kill();
            });
        }
        
        protected override void start()
        {
            base.start();
            
            setState(BBState.Loop);
        }
        
        /// <summary>
        /// Static, so every BulletParabola shares these hashes; createStateHash fills them through
        /// ref.
        /// </summary>
        private static int[] stateHashes;
    }
}
