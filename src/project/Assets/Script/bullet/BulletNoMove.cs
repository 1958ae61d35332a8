/*
 * Keeps a stationary bullet that requests collision 4 for a 180 timer and then kills itself. No
 * movement action is added.
 */
using UnityEngine.SceneManagement;
namespace app{
    namespace bullet{
        /**
         * 動かない攻撃
         * 一定時間当たり判定を出して消えるだけ
         */
        public class BulletNoMove : Bullet{
            public enum BAState{
                Loop,
            }

            /// <summary>
            /// Static, so all instances share one hash array.
            /// </summary>
            static int[] stateHashes;
            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateHash<BAState>(ref stateHashes,-1);
                // The single Loop state is built at id 0.
                createState(0)
                // こちらで当たり判定の発生管理
                    .add(new app.gamemodel.action.RequestCollision(4){always = true})
                    .add(new app.gamemodel.action.Timer(180))
                    .addThinkFinishedEvent(()=>kill());
                ;
            }
            // 開始
            protected override void start(){
                base.start();
                setState(BAState.Loop);
            }
        }
    }
}
