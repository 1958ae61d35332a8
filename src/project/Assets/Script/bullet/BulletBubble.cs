/*
 * Drives a bubble bullet through its own state machine. It grows from zero scale, then drifts
 * toward one of the serialized Positions while wobbling. When it hits a player, it switches to a
 * detention state that sticks to the player and keeps reapplying the Detention temp status. start
 * resets the scale, timer and detentionCount before entering Start, so every run begins from the
 * same values. The bubble ends when its travel or detention action finishes, or after five release
 * events are counted in updateDetention.
 */
using UnityEngine.SceneManagement;
using DG.Tweening;
using app.gamemodel.action;
using app.manager;
namespace app{
    namespace bullet{

        /**
         * 制限時間型バブルショット
         * 当たると捕まって制限時間まで動けない
         * 回数こなしてくると終了
         */
        public class BulletBubble : Bullet{
            /** 捕まった時の移動先 */
            [UnityEngine.SerializeField] private UnityEngine.Vector3[] Positions;
            /** 伸縮アニメーション用の時間 */
            private float timer{get;set;} = 0;
            /** 拘束回数 */
            private int detentionCount{get;set;} = 0;

            /** 状態 */
            enum State{
                Start,
                Loop,
                Finish,
                Detention,
            }

            // 初期化
            protected override void Awake(){
                base.Awake();
                createStateList<State>(-1);
                createState((int)State.Start)
                    .add(new TweenAction(transform.DOScale(1, 60)))
                    .add(new RequestSE(0,0,-1))
                    .addThinkFinishedEvent(()=>setState(State.Loop));
                // The direction is chosen in the setup event, so each entry into Loop aims at a
                // freshly drawn Position. The move covers 14 blocks over 240, with collision
                // request 4 kept on throughout.
                createState((int)State.Loop)
                    .addSetupEvent(() => setupDirection())
                    .add(new MoveStraight(Extentions.block(14),240))
                    .add(new RequestCollision(4){always = true })
                    .addThinkEvent(()=>updateLoop())
                    .addThinkFinishedEvent(()=>kill());
                createState((int)State.Detention)
                    .addThinkEvent(()=>updateDetention())
                    .add(new Timer(180))
                    .addThinkFinishedEvent( () => kill());
                ;
            }
            private void updateDetention(){
                var player = GameManager.player;
                // Counts each think where DetentionRelease was present in the player's previous
                // status. When detentionCount reaches 5, the bubble is killed early, before
                // Timer(180) runs out.
                if(player.isTempStatusOld(Character.CharacterTempStatus.DetentionRelease)){
                    detentionCount++;
                    GameManager.gameCamera.RequestCameraShake(2.5f,0.2f);
                    if(detentionCount>=5){
                        kill();
                        return;
                    }
                }
                // Re-centres on player.cog and re-adds Detention on every think, so the status is
                // refreshed for as long as this state runs.
                position = player.cog;
                player.addTempStatus(Character.CharacterTempStatus.Detention);
            }
            private void setupDirection(){
                // Positions must be non-empty here, because the index is drawn using its length.
                var pos = Positions[
                    AppRandom.range(AppRandom.freeRandom,0,Positions.Length)
                ];
                moveDirection = (pos - position).radZ();
            }
            private void updateLoop(){
                var lscale = transform.localScale;
                // Because timer rises by 0.1 per unit of deltaTime, sin makes x and y move in
                // opposite directions between 0.9 and 1.1. For example, ss = 1 gives a scale of
                // (1.1, 0.9).
                float ss = timer.sin();
                lscale.x = 1+ss*0.1f;
                lscale.y = 1-ss*0.1f;
                transform.localScale = lscale;
                timer += deltaTime * 0.1f;
            }
            protected override void start(){
                base.start();
                // Scale starts at zero so that the Start tween grows it to 1.
                transform.localScale = UnityEngine.Vector3.zero;
                timer = 0;
                detentionCount = 0;
                setState(State.Start);
            }
            protected override void onAttackHit(CollisionContoller.DamageData damage,CollisionData collision,GameModel model){
                var player = damage.damageObject.GetComponent<Player>();
                if(player != null){
                    // A player who is detained now, or was in the previous status, is not grabbed
                    // again; NoHit is set on the damage and nothing else happens.
                    if(player.isTempStatus(Character.CharacterTempStatus.Detention) || player.isTempStatusOld(Character.CharacterTempStatus.Detention)){
                        damage.addFlag(CollisionContoller.DamageData.DamageFlag.NoHit);
                        return;
                    }
                    GameManager.Instance.playerI.addTempStatus(Character.CharacterTempStatus.Detention);
                    // Snaps 16 units above the player before switching to Detention. From then on,
                    // updateDetention follows player.cog instead.
                    position = player.position + new UnityEngine.Vector3(0,16,0);

                    GameManager.gameCamera.RequestCameraShake(2.5f,0.2f);
                    setState(State.Detention);
                }
            }

        }
    }
}
