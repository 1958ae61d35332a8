/*
 * Delays an explosion at a fixed spot. Wait stores the current position as targetPos, waits Delay,
 * and shows a warning. Loop then plays effect 0 and a sound, requests the CollisionID hit, shakes
 * the camera, and kills after 120. dispose releases the warning before the base disposal, so a
 * bullet removed during the wait also clears it.
 */
using UnityEngine;
using app.gamemodel.action;
using app.bullet.action;
using app.manager;
using RequestEffect = app.gamemodel.action.RequestEffect;
using RequestCommonSE = app.gamemodel.action.RequestCommonSE;
using RequestCameraShake = app.gamemodel.action.RequestCameraShake;

namespace app{
    namespace bullet{
        public class BulletDelayExplosion : Bullet {
            
        	[SerializeField] private int CollisionID = 7;
        	/** 着弾までの遅延 */
        	[SerializeField] private float Delay = 60;
            

            enum State{
                Wait,
                Loop,
            };
            ///
            /// 座標セットアップ
            ///
            private void setupTarget(){
              // Captured in the setup event, so the target is wherever the bullet stood when Wait
              // began.
              targetPos = position; 
            }
            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                // Delay is read here in Awake when the state is built, so changing the field after
                // Awake does not change the wait.
                createState((int)State.Wait)
                    .addSetupEvent(() => setupTarget())
                    .wait(Delay)
                	.add(new RequestWarning())
                    .addThinkFinishedEvent( () => setState(State.Loop) );
                ;
                createState((int)State.Loop)
                	.add( new RequestEffect(0,false) )
                	.add(new RequestCommonSE(3,5))
                	.add(new RequestCollision(CollisionID))
                	.add(new RequestCameraShake(2.5f,0.2f))
                	.wait(120)
                    .addThinkFinishedEvent( () => kill());
            }
            public override bool dispose(){
                // Releasing here covers removal from either state, not only the normal end after
                // Loop.
                releaseWarning();
                return base.dispose();
            }
            // 開始
            protected override void start(){
              	base.start();
              	setState(State.Wait);
            }
        }
    }
}
