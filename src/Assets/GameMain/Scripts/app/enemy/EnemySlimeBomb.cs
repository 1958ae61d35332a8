/*
 * Runs a self-destructing slime as a state machine set up in Awake with the shared Enemy.State
 * values. Wait and Run track the player and grow attackTimer. When attackTimer reaches
 * AttackTiming, AttackWait plays a 60-tick wind-up. Attack then sets NoDamage, requests the
 * explosion effect and sound, raises collision 1, hides the sprite and runs the delete sequence.
 */
using app.enemy.action;
using app.gamemodel.action;
using app.character.action;
using Character = app.Character;
using Chase = app.enemy.action.Chase;

namespace app
{
    // ★スライムボム
    public partial class EnemySlimeBomb : Enemy
    {

        protected override void Awake()
        {
            base.Awake();

            // Uses Enemy.State rather than its own enum, so only the base state set is registered
            // into stateHashes.
            createStateHash<Enemy.State>(ref stateHashes); // ステートを登録

            createState(State.Wait)
                .add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true }) // アニメーション再生
                .addThinkEvent(updateWait); // 毎フレーム実行
            // After 60 ticks with knockback applied, returns to Wait; attackTimer keeps its value.
            createState(State.Damage)
                .add(new PlayAnimation(AnimationHashes.Damage)) // アニメーション再生
                .add(new Timer(60)) // 決められた時間アクションを停止
                .add(new ApplyKnockBack()) // 吹き飛ばしの移動を加える
                .addThinkFinishedEvent(()=>
                {
                    setState(State.Wait);
                });

            // Death sequence that ends Attack: it adds Die, waits 30 ticks, then adds DieEnd.
            var delete = new Sequence()
                .add(new AddStatus(Character.CharacterStatus.Die))
                .add(new Timer(30)) // おおよそ0.5秒
                .add(new AddStatus(Character.CharacterStatus.DieEnd));
            // No finished callback is set here; the state ends with the delete sequence instead of
            // going back to Wait.
            createState(State.Attack)
                .add(new AddTempStatus(Character.CharacterTempStatus.NoDamage)) // 無敵設定
                .add(new RequestEffect(0, false)) // 爆発エフェクト
                .add(new RequestCommonSE(3, 5)) // 爆発音
                .add(new RequestCollision(1)) // 攻撃判定
                .add(new HideSprite(true)) // スプライトを非表示にする
                .add(delete); // 削除

            createState(State.AttackWait)
                .add(new PlayAnimation(AnimationHashes.AttackA)) // アニメーション再生
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart)) // 自身の一時的なステータスを追加する
                .add(new Timer(60)) // 決められた時間アクションを停止
                .addThinkFinishedEvent(()=>
                {
                    setState(State.Attack);
                });
            createState(State.Run)
                .add(new Chase((AnimationHashes.Run, AnimationHashes.Run, AnimationHashes.Run), 32) { singleAnimation = true }) // 対象に向けて移動する, 32フレームで移動完了
                .addSetupEvent(() =>
                {
                    targetPos = playerPosition; // 攻撃対象の座標を設定して
                })
                .addThinkEvent(updateRun) // 毎フレーム実行
                .addThinkFinishedEvent(()=>
                {
                    setState(State.Wait); // ステートをWaitに遷移させる
                }); // 移動が完了するとWaitのモーションに遷移する
        }

        private void updateRun()
        {
            // Losing sight of the player stops the chase and drops back to Wait.
            if (!isFind)
            { // プレイヤーが見えなくなったのでWaitステートに遷移する
                setState(State.Wait);
                return;
            }
            targetPos = playerPosition; // 攻撃対象の座標を更新
            attackTimer += deltaTime; // 時間加算
        }

        /// <summary>
        /// Runs on each Wait frame and does nothing while the player is unseen. Distance is checked
        /// before timing, so a distant player is chased rather than attacked even when attackTimer
        /// is due.
        /// </summary>
        private void updateWait()
        {
            if (!isFind)
            {
                return;
            }

            attackTimer += deltaTime; // 時間加算
                                      // プレイヤーが見えていて一定距離を超えたのでRunステートに遷移する
            if (getPlayerDistance() >= param.ChaseRange.block())
            {
                setState(State.Run);
                return;
            }

            // 攻撃間隔の時間を超えたのでAttackステートに遷移する
            if (attackTimer >= param.AttackTiming)
            {
                setState(State.AttackWait);
            }
        }

        public override void requestFootStep()
        {
            requestSE(0, 0);

        }
    }
}
