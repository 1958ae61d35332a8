/*
 * Drops a small meteor. Loop shows a warning and lerps the position over 60. Finish plays a sound,
 * hides the sprite, activates object 0, shakes the camera, requests collision 2, and kills after
 * 60. OnDisable deactivates object 0, so the object activated on landing does not stay on once
 * this bullet is disabled.
 */
using UnityEngine;
using app.bullet.action;

namespace app{
    namespace bullet{
        /**
         * メテオの小さい攻撃にかかわる部分
         */
        public class BulletMeteorSmall : Bullet{
            enum State{
                Loop,
                Finish,
            }

            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                createState((int)State.Loop)
                    .add( new RequestWarning() )
                    .add( new app.gamemodel.action.LerpPosition(60) )
                    .addThinkFinishedEvent( () => setState(State.Finish));
                ;

                // The hit and the shake happen on landing; Timer(60) only delays the kill.
                createState((int)State.Finish)
                    .add( new app.gamemodel.action.RequestSE(0,1,-1))
                    .add( new app.gamemodel.action.HideSprite(true) )
                    .add(new app.gamemodel.action.ActivateObject(0,Vector3.zero) )
                    .add(new app.gamemodel.action.RequestCameraShake(2.5f,0.2f))
                    .add( new app.gamemodel.action.RequestCollision(2) )
                    .add( new app.gamemodel.action.Timer(60) )
                    .addThinkFinishedEvent( () => kill());
                ;
            }
            private void OnDisable() {
                deactivateObject(0);
            }
            // 開始
            protected override void start(){
                base.start();
                setState(State.Loop);
            }
        }
    }
}
