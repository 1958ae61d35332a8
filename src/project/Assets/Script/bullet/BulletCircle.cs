/*
 * Orbits a bullet around a centre point and then releases it. Appear lasts 60, Loop adds collision
 * for 120, and Launch hands movement to MoveCircular for 360 before kill. During Appear or Loop,
 * LateUpdate advances moveDirection as an angle and places the bullet 96 units from center, which
 * follows owner.cog when an owner exists. isLaunched lets callers tell whether the orbit phase has
 * ended.
 */
using UnityEngine.SceneManagement;
namespace app{
    namespace bullet{
        /**
         * ぐるぐる回る弾
         * 途中から直線モード開始
         */
        public class BulletCircle : Bullet{
            public enum State{
                Appear,
                Loop,
                Launch,
            };

            /** 中心座標 */
            public UnityEngine.Vector3 center{get;set;} = new UnityEngine.Vector3(0,0,0);

            // 初期化
            protected override void Awake(){
                base.Awake();

                createStateList<State>(-1);
                // 出現
                createState((int)State.Appear)
                    .add(new app.gamemodel.action.Timer(60f))
                    .addThinkFinishedEvent( () => setState(State.Loop) );
                // 周回と判定
                createState((int)State.Loop)
                    .add(new app.gamemodel.action.RequestCollision(6){always = true} )
                    .add(new app.gamemodel.action.Timer(120f))
                    .addThinkFinishedEvent( () => setState(State.Launch) );
                // 射出
                createState((int)State.Launch)
                    .add(new app.gamemodel.action.RequestCollision(6){always = true} )
                    .add(new app.gamemodel.action.Timer(360f))
                    .add(new app.bullet.circle.action.MoveCircular())
                    .addThinkFinishedEvent( () => kill());
            }

            // 射出しているかどうか
            public bool isLaunched(){
                return (int)State.Launch == getCurrentStateID();
            }

            // 開始
            protected override void start(){
                base.start();
                setState(State.Appear);
            }
            /// <summary>
            /// The orbit position is written after base.LateUpdate, so it is the last position set
            /// this frame in Appear and Loop.
            /// </summary>
            protected override void LateUpdate(){
                base.LateUpdate();
                int sid = getCurrentStateID();
                if((int)State.Loop == sid || (int)State.Appear == sid){
                    // moveDirection doubles as the orbit angle. At 0.03 per unit of deltaTime, a
                    // full turn of 2π takes about 209 units.
                    moveDirection += 0.03f * deltaTime;
                    // 中心座標更新
                    if(owner != null){
                        center = owner.cog;
                    }

                    // Example: with center (0,0) and angle 0, the bullet sits at (96,0); at π/2 it
                    // sits at (0,96). When Launch begins, moveDirection still holds the last orbit
                    // angle.
                    position = center + new UnityEngine.Vector3(96*moveDirection.cos(),96*moveDirection.sin(),0);
                }
            }
        }
    }
}
