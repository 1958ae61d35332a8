/*
 * Runs an ice window in three steps. Loop plays the Move action. Wait holds for 60 while a
 * white-to-blue colour animation marks the coming hit. Attack plays sound and effect, requests
 * collision 5, and kills after 30. Collision is requested only in Attack, so the barrier cannot
 * hit while moving or during the colour warning.
 */
using UnityEngine;

namespace app{
    namespace bullet{
        /**
         * 氷の窓
         * 一定時間遅れて当たり判定発生
         */

        public class BulletIceBarrier : Bullet{
            public enum State{
                Loop,
                Wait,
                Attack,
            };
            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                createState((int)State.Loop)
                    .add(new app.bullet.iceBarrier.action.Move())
                    .addThinkFinishedEvent( () => setState(State.Wait) );
                ;
                createState((int)State.Wait)
                    .wait(60)
                    .add(new app.bullet.iceBarrier.action.ColorAnimation(UnityEngine.Color.white,UnityEngine.Color.blue,60){always = true})
                    .addThinkFinishedEvent( () => setState(State.Attack) );
                ;
                // Reached only from Wait, so the hit comes 60 after Move finishes.
                createState((int)State.Attack)
                    .add( new app.gamemodel.action.RequestSE(0,1,-1) )
                    .add( new app.gamemodel.action.RequestCollision(5) )
                    .add( new app.gamemodel.action.RequestEffect(0,false) )
                    .wait(30)
                    .addThinkFinishedEvent( () => kill() );
                ;
            }
            // 開始
            protected override void start(){
                base.start();
                setState(State.Loop);
            }
        }
    }
}
