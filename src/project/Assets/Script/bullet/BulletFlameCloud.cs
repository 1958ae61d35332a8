/*
 * Lobs a shell in an arc and turns it into a cloud. Loop sets a target 3 blocks along
 * moveDirection and follows a Parabola lasting Time with a 2-block peak. Explode then hides the
 * sprite, plays effect 0 and a sound, requests collision 3, and kills after 180.
 */
using UnityEngine;
using app.bullet.action;

namespace app{
    namespace bullet{
        /**
         * 霧を発射するカノン弾
         */
        public class BulletFlameCloud :Bullet{
        	/** 発射してから到達まで */
        	[SerializeField] private float Time = 120;
            /// <summary>
            /// Static, so the hash array is shared by all instances of this class.
            /// </summary>
            static int[] stateHashes;
            enum BBState{
                Loop,
                Explode,
            }

            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateHash<BBState>(ref stateHashes,-1);
                // Time is read when the Parabola is created in Awake, so it must be set before
                // Awake runs.
                createState((int)BBState.Loop)
                    .add( new Parabola(){maxTime = Time,maxHeight = Extentions.block(2f)} )
                    .addSetupEvent(()=>setup())
                    .addThinkFinishedEvent( () => setState(BBState.Explode) );
                ;

                createState((int)BBState.Explode)
                    .add( new app.gamemodel.action.Timer(180) )
                    .add( new app.gamemodel.action.RequestEffect(0,false) )
                    .add( new app.gamemodel.action.HideSprite(true) )
                    .add( new app.gamemodel.action.RequestSE(0,0,-1))
                    .add( new app.gamemodel.action.RequestCollision(3))
                    .addThinkFinishedEvent( () => kill() );
                ;

            }
            private void setup(){
                // Example: with moveDirection 0 and position (10,0), the target is (10 + block(3),
                // 0). z is always forced to 0.
                targetPos = new Vector3(position.x+(moveDirection.cos() * Extentions.block(3)), position.y+(moveDirection.sin()* Extentions.block(3)), 0);
            }
            // 開始
            protected override void start(){
                base.start();
                setState(BBState.Loop);
            }
        }
    }
}
