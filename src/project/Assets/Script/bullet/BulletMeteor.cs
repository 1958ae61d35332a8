/*
 * Drops a meteor that becomes a breakable obstacle. Loop shows a warning and lerps the position
 * over 60. Finish then swaps to the ground sprite, enables Eraser, registers a press entry with
 * CollisionSystem, plays sound and effects, requests collision 2, and stays in that state. Update
 * destroys the object with a sound and effect once Eraser reports broken during Finish. The press
 * entry is released in start, dispose and OnDestroy.
 */
using UnityEngine;
using app.gamemodel.action;
using app.manager;

namespace app{
    namespace bullet{
        /**
         * メテオ本体
         */
        public class BulletMeteor : Bullet{
            /** 飛んでいる時のスプライト */
            [SerializeField] private Sprite FlyingSprite;
            /** 地表にある時のスプライト */
            [SerializeField] private Sprite GroundSprite;
            /** 消えるのに使用するスクリプト */
            [SerializeField] private BulletEraser Eraser;
            /** 降りてくる時のエフェクト */
            [SerializeField] private GameObject Effect;

            enum State{
                Loop,
                Finish,
            };

            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                createState((int)State.Loop)
                    .add( new app.bullet.action.RequestWarning())
                    .add( new app.gamemodel.action.LerpPosition(60) )
                    .addThinkFinishedEvent( () => setState(State.Finish) );
                ;

                createState((int)State.Finish)
                    .addSetupEvent(()=>setupFinish())
                    .add( new app.gamemodel.action.StopEffect(2))
                    .add( new app.gamemodel.action.RequestSE(0,1,-1))
                    .add( new app.gamemodel.action.RequestEffect(0,false) )
                    .add(new app.gamemodel.action.RequestEffect(1,false))
                    .add( new app.gamemodel.action.RequestCollision(2) )
                    .add( new app.gamemodel.action.Endless() );
                ;
            }
            // 破棄時の処理
            public override bool dispose(){
                disposePress();
                return base.dispose();
            }

            // 破棄
            protected override void OnDestroy() {
                disposePress();
                base.OnDestroy();
            }

            // 初期化
            private void initPress(){
                // Registered on this transform with float.MaxValue and marked as max weight;
                // pressWork keeps the handle so disposePress can flag it later.
                pressWork = CollisionSystem.Instance.add(32,transform,Vector3.zero,float.MaxValue);
                pressWork.isMaxWeight = true;
            }
            // 開始
            protected override void start(){
                base.start();
                // Eraser is switched off and cleared until landing, and Update also requires
                // Finish, so the break check cannot fire during the fall.
                Eraser.enabled = false;
                Eraser.broken = false;
                cachedSprite.sprite = FlyingSprite;
                cachedSprite.sortingOrder = 1;
                setState(State.Loop);
                // Drops any press entry left from an earlier run of this object.
                disposePress();
            }
            private void disposePress(){
                // The null check lets disposePress be called repeatedly: the entry is flagged once
                // and the reference is then dropped.
                if(pressWork != null){
                    pressWork.dispose = true;
                    pressWork = null;
                }
            }
            /// 
            /// 着弾時にセットアップ
            /// 
            private void setupFinish(){
                Eraser.enabled = true;
                cachedSprite.sprite = GroundSprite;
                // The ground sprite is drawn at order 0, below the falling order of 1.
                cachedSprite.sortingOrder = 0;
                initPress();
            }

            protected override void Update(){
                base.Update();
                if(Eraser.broken && isState(State.Finish)){
                    requestSE(0,4);
                    Instantiate(Effect,position,Quaternion.identity,GameManager.temp);
                    // Removed with Destroy rather than kill; OnDestroy then releases the press
                    // entry.
                    Destroy(gameObject);
                }
            }
        }
    }
}
