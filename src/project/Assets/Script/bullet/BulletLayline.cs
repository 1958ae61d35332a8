/*
 * Stretches a line sprite between two shuriken transforms. setPosition places the sprite at
 * ShurikenL, sets its width to the XY distance to ShurikenR, and rotates it to face that shuriken.
 * Setup fades the colour to white over 60 while tracking both shurikens. Loop keeps tracking and
 * widens collision shape 4 to match the sprite. finish fades to clear over 30 and then deactivates
 * the object. OnEnable resets the colour and calls start, so each re-enable restarts from Setup.
 */
using UnityEngine;
using DG.Tweening;

namespace app{
    namespace bullet{
        /**
         * ブラッドライン
         */

        public class BulletLayline : Bullet{
            /** シュリケンその1 */
            [SerializeField] private Transform ShurikenL;
            /** シュリケンその2 */
            [SerializeField] private Transform ShurikenR;

            /** 状態 */
            enum State{
                Setup,
                Loop,
                Finish,
            };

            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                // Both tweens are created once here, and the same instances are given to the Setup
                // and Finish states.
                var a = cachedSprite.DOColor(Color.white,60);
                var c = cachedSprite.DOColor(new Color(0, 0, 0, 0), 30);
                createState((int)State.Setup)
                    .add(new app.gamemodel.action.GeneralEvent(){
                        onUpdate = ()=>setPosition(),
                        always = true
                    })
                    .add(new app.gamemodel.action.TweenAction(a))
                    .addThinkFinishedEvent( () => setState(State.Loop) );
                ;
                createState((int)State.Loop)
                    .add( new app.gamemodel.action.Endless() )
                    .addThinkEvent(()=>updateLoop());
                ;
                createState((int)State.Finish)
                    .add( new app.gamemodel.action.TweenAction(c) )
                    .addThinkFinishedEvent(()=>deactivate());
                ;
            }

            /** 終了演出開始 */
            public void finish(){
                // Can be called from any state; the Finish fade begins from the current colour.
                setState(State.Finish);
                
            }

            /// 
            /// 非表示設定
            /// 
            private void deactivate(){
                gameObject.SetActive(false);
            }
            /// 
            /// 座標設定
            /// 
            private void setPosition(){
                position = ShurikenL.position;
                // 長さを調整
                var lsize = cachedSprite.size;
                var mainDir = ShurikenR.position - ShurikenL.position;
                // Example: shurikens at (0,0) and (30,40) give a width of 50 and an angle of about
                // 0.927 rad.
                lsize.x = mainDir.magnitudeXY();
                cachedSprite.size = lsize;
                // 向きを調整
                rotationZ = moveDirection = mainDir.radZ();
            }
            /// 
            /// 更新処理
            /// 
            private void updateLoop(){
                setPosition();
                // コライダー更新
                CollisionData data = cachedCollisionController.Resource.CollisionList[4];
                var c = data.Shapes[0];
                c.p1.x = cachedSprite.size.x;
                data.Shapes[0] = c;
                // Requests collider 4 on every Loop think, after the width update.
                requestCollider(4,null);
            }

            // クローン開始
            private void OnEnable() {
                setPosition();
                // The colour starts fully transparent so the Setup tween fades in from clear.
                cachedSprite.color = new Color(0, 0, 0, 0);
                start();
            }
            // 開始
            protected override void start(){
                base.start();
                setState(State.Setup);
            }
        }
    }
}
