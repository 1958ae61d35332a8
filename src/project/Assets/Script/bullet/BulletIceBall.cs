/*
 * Manages a snowball held by an EnemyIce. Idle keeps it at the enemy's left-hand position, and
 * launch raises its sorting order and moves it straight using Resource's distance, speed and
 * collision. Each Loop think compares the position with four fixed bounds. Crossing one while
 * heading outward spawns a small ice piece from enemyIce facing back inward, then Erase hides the
 * sprite, plays sound and effect, and kills after 30. enemyIce must be assigned before start,
 * because Idle reads it on every think.
 */
using UnityEngine;
using app.bullet.action;
using app.manager;


namespace app{
    namespace bullet{
        /**
         * 雪玉
         */
        public class BulletIceBall :Bullet{
            /** この攻撃を発射する雪だるまへの参照 */
            public EnemyIce enemyIce{get;set;}

            /// <summary>
            /// Read in Awake, so Resource must already be assigned; Loop copies its Distance, Speed
            /// and Collision at that time.
            /// </summary>
            [SerializeField] private BulletStraightParameterResource Resource;
            public enum State{
                Idle,
                Loop,
                Erase,
            }
            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                createState((int)State.Idle)
                    .addThinkEvent(()=>updateIdle())
                    .add(new app.gamemodel.action.Endless())
                ;
                // Entered only through launch, since Idle contains an Endless action.
                createState((int)State.Loop)
                    .add( new Straight(){distance = Extentions.block(Resource.Distance), speed = Extentions.block(Resource.Speed)} )
                    .add( new app.gamemodel.action.RequestCollision(Resource.Collision){always = true} )
                    .addThinkEvent(()=>wallhit())
                    .addThinkFinishedEvent( () => kill())
                ;
                createState((int)State.Erase)
                    .add( new app.gamemodel.action.HideSprite(true) )
                    .add( new app.gamemodel.action.RequestCommonSE(1,2))
                    .add(new app.gamemodel.action.RequestEffect(0,false))
                    .wait(30)
                    .addThinkFinishedEvent( () => kill());
                ;

            }
            private void updateIdle(){
                transform.position = enemyIce.handLPosition;
            }
            public void launch(){
                // Draws above the idle sorting order of 12 set in start.
                cachedSprite.sortingOrder = 20;
                setState(State.Loop);
            }
            private void wallhit(){
                var pos = position;

                // Each wall only counts when the direction points toward it, so a ball already
                // heading back inside is not erased.
                var dir = moveDirection.normalizeRad();
                // 左壁
                if(pos.x < -200){
                    // Left wall: moving outward means an angle beyond ±π/2, such as π for straight
                    // left. The piece is placed half a block inside and given angle 0, pointing
                    // right. Only the first matching wall is handled, because of the return.
                    if(dir > UnityEngine.Mathf.PI * 0.5f || dir < -UnityEngine.Mathf.PI * 0.5f){
                        pos.x = -200 + Extentions.block(0.5f);
                        enemyIce.createIceMini(0,pos);
                        setState(State.Erase);
                        return;
                    }
                }
                // 右壁
                if(pos.x > 200){
                    // Right wall: the angle must lie strictly between -π/2 and π/2. The piece is
                    // given -π, pointing left.
                    if(dir < UnityEngine.Mathf.PI * 0.5f && dir > -UnityEngine.Mathf.PI * 0.5f){
                        pos.x = 200 - Extentions.block(0.5f);
                        enemyIce.createIceMini(-UnityEngine.Mathf.PI,pos);
                        setState(State.Erase);
                        return;
                    }
                }
                // 壁下
                if(pos.y < -124){
                    // Floor: an angle between -π and 0 means moving down. The piece faces up at
                    // π/2.
                    if(dir > -UnityEngine.Mathf.PI && dir < 0){
                        pos.y = -124 + Extentions.block(0.5f);
                        enemyIce.createIceMini(UnityEngine.Mathf.PI * 0.5f,pos);
                        setState(State.Erase);
                        return;
                    }
                }
                // 壁上
                if(pos.y > 64){
                    // Ceiling: an angle between 0 and π means moving up. The piece faces down at
                    // -π/2.
                    if(dir < UnityEngine.Mathf.PI && dir > 0){
                        pos.y = 64 - Extentions.block(0.5f);
                        enemyIce.createIceMini(-UnityEngine.Mathf.PI * 0.5f,pos);
                        setState(State.Erase);
                        return;
                    }
                }
            }
            // 開始
            protected override void start(){
                base.start();
                // 開始
                cachedSprite.sortingOrder = 12;
                setState(State.Idle);
            }
        }
    }
}
