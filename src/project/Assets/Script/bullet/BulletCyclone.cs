/*
 * Runs a cyclone bullet. Start fires effect 0 and slides 3 blocks. Loop runs the Cyclone action,
 * starts a repeating sound after a 60 wait, keeps collision 10 on, and grows particle 0 each
 * think. End waits 60 and then kills. start sets the scale to 0.25 first, and leaving Loop stops
 * effect 0 through the finalizer.
 */
using UnityEngine.SceneManagement;
namespace app{
    namespace bullet{
        /**
         * 大竜巻
         */

        public class BulletCyclone : Bullet{
            /** 拡大率 */
            private UnityEngine.Vector3 scale;
            /** 状態 */
            enum State{
                Start,
                Loop,
                End,
            }

            // 初期化
            protected override void Awake(){
                base.Awake();

                createStateList<State>(-1);
                createState((int)State.Start)
                    .add( new app.gamemodel.action.RequestEffect(0,false))
                    .add( new app.bullet.action.Straight(){distance = Extentions.block(3),speed = Extentions.block(0.1f)})
                    .addThinkFinishedEvent( () => setState(State.Loop) );
                ;

                var controller = 
                createState((int)State.Loop)
                    .add(new app.bullet.cyclone.action.Cyclone(){always=true})
                    .wait(60)
                    .add(new app.gamemodel.action.RequestSERepeat(2,8,14));
                controller.add( new app.gamemodel.action.RequestCollision(10){always = true} )
                    .addThinkEvent(()=>updateScale())
                    .addThinkFinishedEvent( () => setState(State.End) )
                    .addFinalizer(()=>stopEffect(0));
                ;

                createState((int)State.End)
                    .wait(60)
                    .addThinkFinishedEvent( () => kill() );
            }
            private void updateScale(){
                // Grows by 0.04 per unit of deltaTime and clamps at 1, so starting from 0.25 it
                // reaches full size after about 18.75 units. y copies x to keep the scaling
                // uniform.
                scale.x = (scale.x + (0.04f*deltaTime)).min(1);
                scale.y = scale.x;
                ParticleObject[0].transform.localScale = scale;
            }
            // 開始
            protected override void start(){
                base.start();
                setState(State.Start);
                scale.x = 0.25f;
                scale.y = 0.25f;
                scale.z = 1;
                // ParticleObject needs at least one element, because both start and updateScale
                // index entry 0.
                ParticleObject[0].transform.localScale = scale;
            }
        }
    }
}
