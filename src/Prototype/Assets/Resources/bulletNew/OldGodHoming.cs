/*
 * Turns the straight bullet into a telegraphed shot. In an Idle state it stretches its Y scale
 * from 0 to 1 and, when HomingMode is set, keeps aiming at the player. After a wait of 1.5 × 60 it
 * calls launch, which switches to BulletStraight's Loop state. HomingMode is read in Awake, so it
 * decides which Idle state gets built.
 */
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;
using DG.Tweening;
using Sequence = app.gamemodel.action.Sequence;

namespace app.bullet
{
    public class BulletOldGodHoming : BulletStraight
    {

        public bool callSE
        {
            get;
            set;
        } = false;

        protected override void Awake()
        {
            
            base.Awake();
            // Set after base.Awake, so this value replaces whatever the base set.
            colliderID = -1;
            
            var tweener = transform.DOScaleY(1.0f, 0.5f * 60);

            var sequence = new Sequence().wait(1.5f*60, false)
                .add(launch, false, false);
            
            if (HomingMode)
            {
                createState((int) BAState.Idle)
                    .add(new TweenAction(tweener))
                    .add(new GeneralEvent{always = true, onUpdate = updateDirection})
                    .add(sequence); 
            }
            else
            {
                createState((int) BAState.Idle)
                    .add(new TweenAction(tweener))
                    .add(sequence); 
            }
        }


  
        public override void initialize()
        {
            base.initialize();
            
            // Both initialize and start flatten the Y scale to 0, so the tween in Idle always
            // stretches up from zero height.
            transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        }

        protected override void start()
        {
            base.start();
            
            transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
            // This single call aims the bullet when it spawns; in non-homing mode the call returns
            // without turning it.
            setState ((int) BAState.Idle);
            updateDirection();
        }

        public void launch()
        {
            setState((int) BAState.Loop);
            if (callSE)
            {
                SEManager.Instance.RequestSE(3, 8);
                GameManager.gameCamera.RequestCameraShake(2.5f,0.2f);
            }
        }


        private void updateDirection()
        {
            if (!HomingMode) return;
            
            // Sets both the drawn rotation and the travel direction to the angle from this
            // bullet's cog toward the player's cog, so the Loop state that follows moves along
            // that line.
            rotationZ = moveDirection = (GameManager.player.cog - cog).atan2();
        }

        [SerializeField]
        private bool HomingMode = true;
    }
}
