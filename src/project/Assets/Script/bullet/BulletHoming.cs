/*
 * Sets up a homing bullet from serialized fields. It holds still for Wait, then homes for Duration
 * at up to MaxSpeed with collision CollisionID on. It kills itself when the duration ends, on
 * either guard result, or on a wall hit when WallHit is set. All of these fields are read in Awake
 * when the states are built.
 */
using UnityEngine.SceneManagement;
namespace app{
    namespace bullet{
        /**
         * ホーミング攻撃
         */
        public class BulletHoming : Bullet{

            /** 当たり判定ID */
            [UnityEngine.SerializeField] private int CollisionID = 5;
            /** 停止時間 */
            [UnityEngine.SerializeField] private float Wait = 60;
            /** 持続時間 */
            [UnityEngine.SerializeField] private float Duration = 300;
            /** 最高飛ぶ速さ */
            [UnityEngine.SerializeField] private float MaxSpeed = 1;
            /** 壁判定があるか */
            [UnityEngine.SerializeField] private bool WallHit = false;

            /** 状態 */
            public enum BHState{
                Start,
                Loop,
                Erase,
            };

            /** 弾の番号 */
            public int index{get;set;}
            // 初期化
            protected override void Awake(){
                base.Awake();

                colliderID = -1;


                createStateList<BHState>(-1);
                // Start only counts down Wait; homing and collision begin in Loop.
                createState((int)BHState.Start)
                    .add( new app.gamemodel.action.Timer(Wait) )
                    .addThinkFinishedEvent( () => setState(BHState.Loop) );
                ;
                var controller =
                createState((int)BHState.Loop)
                    .add( new app.bullet.homing.action.Homing(MaxSpeed,0.1f,0.1f,0.001f))
                    .add( new app.gamemodel.action.Timer(Duration) )
                    .add( new app.gamemodel.action.RequestCollision(CollisionID){always =true});
                controller
                    .add(new app.gamemodel.action.Conditional(()=>{
                        return WallHit;
                    },new app.gamemodel.action.GeneralEvent(){
                        onUpdate = ()=>{
                            wall();
                        },
                        always = true
                    }){always = true})
                    .addThinkFinishedEvent( () => kill() );
                ;
                if(WallHit){
                    checkWallHit = true;
                }

                // Subscribed once per Awake; either the guard or the no-guard outcome from the
                // collision controller ends the bullet.
                cachedCollisionController.onGuard += ()=>kill();
                cachedCollisionController.onNoGuard += ()=>kill();
            }
            private void wall(){
                if(isBulletStatus(BulletStatus.WallHit)){
                    kill();
                }
            }
            // 開始
            protected override void start(){
                base.start();
                setState(BHState.Start,true);
            }
        }
    }
}
