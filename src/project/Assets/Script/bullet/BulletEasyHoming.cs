/*
 * Builds a slow homing bullet that targets GameManager.player and steers with the Homing action
 * while collision 1 is on. It kills itself on a wall hit or when homing ends. A Wait state that
 * leads to Homing after 120 is also built, but start enters Homing directly.
 */
namespace app{
    namespace bullet{
        /**
         * ゆるゆるホーミング弾
         */
        public class BulletEasyHoming : Bullet{
            public enum BAState{
                Wait,
                Homing,
            }
            // 初期化
            protected override void Awake(){
                base.Awake();

                createStateList<BAState>(-1);
                createState((int)BAState.Wait)
                    .add( new app.gamemodel.action.Timer(120) )
                    .addThinkFinishedEvent( () => setState(BAState.Homing) );
                ;
                createState((int)BAState.Homing)
                    .addSetupEvent(()=>targetModel = app.manager.GameManager.player)
                    .add( new app.bullet.action.Homing(320,0,5,0.2f,0.15f,60) )
                    .add( new app.gamemodel.action.RequestCollision(1){always = true} )
                    .addThinkEvent(()=>{
                        // Checked on every think, so the bullet ends on the first frame the
                        // WallHit status appears.
                        if(isBulletStatus(BulletStatus.WallHit)){
                            kill();
                        }
                    })
                    .addThinkFinishedEvent( () => kill());
                ;
                // Wall checking is switched on once in Awake, after the states are built.
                checkWallHit = true;

            }
            
            // 開始
            protected override void start(){
                base.start();
                setState(BAState.Homing);
            }
        }
    }
}
