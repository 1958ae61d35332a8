/*
 * Fires a bullet that travels straight for 6 blocks at a speed of 0.1 block, with collision 2 on,
 * and then kills itself. destroyOnAttackHit is set, so a hit can also end it.
 */
using UnityEngine;
using app.bullet.action;
namespace app{
    namespace bullet{
        /**
         * 火の玉
         * 速度一定で直進する弾
         * 
         */

        public class BulletFireball :Bullet{
            /// <summary>
            /// Static, so the state hash array is shared by every BulletFireball instance.
            /// </summary>
            static int[] stateHashes;

            // 初期化
            protected override void Awake(){
                base.Awake();
                destroyOnAttackHit = true;
                createStateHash<BulletState>(ref stateHashes,-1);
                // The only state is built at id 0.
                createState(0)
                    .add( new Straight(){distance = Extentions.block(6), speed = Extentions.block(0.1f)} )
                    .add( new app.gamemodel.action.RequestCollision(2){always = true} )
                    .addSetupEvent(()=>setup())
                    .addThinkFinishedEvent( () => kill() );
                ;

            }
            // 開始
            protected override void start(){
                base.start();
                setState(BulletState.Loop);
            }
            private void setup(){
            }
        }
    }
}
