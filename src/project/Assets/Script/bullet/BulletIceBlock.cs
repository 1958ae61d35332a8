/*
 * Throws an ice block along a Parabola lasting 45 with a 2-block peak, then slides it 10 blocks
 * over 100 with collision 1 on. While sliding, wallhit checks the stage tile under it. Reaching a
 * Grid collider, a position with no stage data, or the end of the slide moves it to Finish. Finish
 * waits 30, plays sound and effect, hides the sprite, and kills.
 */
using UnityEngine.Tilemaps;
using app.manager;

namespace app{
    namespace bullet{
        /**
         * 氷塊攻撃
         */
        public class BulletIceBlock : Bullet{
            /** 何秒かけて飛ぶか */
            private const float Time = 45;
            private enum State{
                Loop,
                Slide,
                Finish,
            };

            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);

                createState((int)State.Loop)
                    .add( new app.bullet.action.Parabola(){maxTime = Time,maxHeight = Extentions.block(2)} )
                    .addThinkFinishedEvent( () => setState(State.Slide) );
                ;
                createState((int)State.Slide)
                    .addThinkEvent(()=>wallhit())
                    .add( new app.gamemodel.action.MoveStraight(Extentions.block(10),100) )
                    .add( new app.gamemodel.action.RequestCollision(1){always = true} )
                    .addThinkFinishedEvent( () => setState(State.Finish) );
                ;
                createState((int)State.Finish)
                    .wait(30)
                    .add( new app.gamemodel.action.RequestCommonSE(1,4))
                    .add(new app.gamemodel.action.RequestEffect(0,false))
                    .add( new app.gamemodel.action.HideSprite(true))
                    .addThinkFinishedEvent( () => kill());
            }
            // 壁当たりチェック
            private void wallhit(){
                // コライダーチェック
                bool hit = false;
                // A null result from getAster counts as a hit, so the block stops rather than
                // sliding where no collider can be read.
                var col = GameManager.Instance.stagegenerator.getAster(position);
                if(col!=null){
                    // Only the Grid collider type stops the block; any other tile type lets it
                    // keep sliding.
                    hit = (col.getColliderType(position) == Tile.ColliderType.Grid);
                }else{
                    hit = true;
                }
                if(hit){
                    // Switching state from the think event ends the slide before MoveStraight
                    // completes.
                    setState(State.Finish);
                }
            }
            protected override void start(){
                base.start();
                setState(State.Loop);
            }
        }
    }
}
