/*
 * Runs a bird enemy that charges twice in a row, as a state machine set up in Awake from ECState.
 * Wait chases when the player is at or beyond ChaseRange, and otherwise advances attackTimer. When
 * attackTimer reaches AttackTiming, the chain runs AttackStart, Attack, AttackEnd, Attack2,
 * AttackEnd2 and back to Wait. attackSetup fixes targetPos 64 units along the direction to the
 * player at the start of the chain. start() puts the bird into Wait.
 */
using UnityEngine;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using Character = app.Character;
using Chase = app.enemy.action.Chase;
namespace app
{
    // ★電撃の鳥
    public partial class EnemySpeeder : Enemy
    {
        protected override void Awake()
        {
            base.Awake();

            createStateList<ECState>(); // ステートを登録

            createState(ECState.Wait)
                .add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true }) // アニメーション再生
                .addThinkEvent(updateWait); // 毎フレーム実行
            // Knockback plus a 120-tick pause (60 × 2) before returning to Wait.
            createState(ECState.Damage)
                .add(new ApplyKnockBack()) // 吹き飛ばしの移動を加える
                .add(new PlayAnimation3(MultiAnimationHashes.Damage)) // アニメーション再生
                .add(new Timer(60 * 2)) // 決められた時間アクションを停止
                .addThinkFinishedEvent(gotoWait);
            // The Chase limit is ChaseRange minus 0.5 converted by block(); for example, a
            // ChaseRange of 4 gives 3.5 blocks. param is read here in Awake, so it must already be
            // available.
            createState(ECState.Run)
                .add(new Chase(MultiAnimationHashes.Run, (param.ChaseRange - 0.5f).block())) // 対象に向けて移動する
                .addSetupEvent(() =>
                {
                    targetPos = playerPosition; // 攻撃対象の座標を設定して
                })
                .addThinkEvent(updateRun) // 毎フレーム実行
                .addThinkFinishedEvent(gotoWait);
            // A 30-tick wind-up. attackSetup sets targetPos and moveDirection once at entry, from
            // where the player is at that moment.
            createState(ECState.AttackStart)
                .add(setupTargetDirection) // ターゲットの方向を向く
                .add(new PlayAnimation3(MultiAnimationHashes.AttackStart)) // アニメーション再生
                .add(new Timer(30)) // 決められた時間アクションを停止
                .addSetupEvent(attackSetup)
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart)) // 自身の一時的なステータスを追加する
                .addThinkFinishedEvent(()=>
                {
                    setState(ECState.Attack); // ステートをAttackに遷移させる
                });
            // First dash: 2 blocks at speed 15 with weight -1 and collision 1 kept on (always =
            // true), then AttackEnd.
            createState(ECState.Attack)
                .add(new PlayAnimation3(MultiAnimationHashes.Attack)) // アニメーション再生
                .add(new MoveStraight(2.block(), 15f)) // 現在のスピードから指定スピードまで加速
                .add(new SetWeight(-1)) // 鳥を押せるように設定
                .add(new RequestCollision(1) { always = true }) // 判定の表示を発生させる
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack)) // 自身の一時的なステータスを追加する
                .addSetupEvent(setTargetDirection) // ターゲットの方向を向く
                .addThinkFinishedEvent(()=>
                {
                    setState(ECState.AttackEnd); // アタックの終わりのモーションに移行
                });
            // Second dash, built like Attack but with SetWeight placed before MoveStraight. It
            // leads to AttackEnd2, which ends the chain.
            createState(ECState.Attack2)
                .add(new PlayAnimation3(MultiAnimationHashes.Attack)) // アニメーション再生
                .add(new SetWeight(-1)) // 鳥を押せるように設定
                .add(new MoveStraight(2.block(), 15f)) // 現在のスピードから指定スピードまで加速
                .add(new RequestCollision(1) { always = true }) // 判定の表示を発生させる
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack)) // 自身の一時的なステータスを追加する
                .addSetupEvent(setTargetDirection) // ターゲットの方向を向く
                .addThinkFinishedEvent(()=>
                {
                    setState(ECState.AttackEnd2); // アタックの終わりのモーションに移行
                });
            // A 10-tick pause between the two dashes.
            createState(ECState.AttackEnd)
                .add(new PlayAnimation3(MultiAnimationHashes.AttackEnd)) // アニメーション再生
                .add(new Timer(10)) // 決められた時間アクションを停止
                .addThinkFinishedEvent(()=>
                {
                    setState(ECState.Attack2); // 2回目のアタックに移行
                });
            // A shorter 4-tick pause, then back to Wait.
            createState(ECState.AttackEnd2)
                .add(new PlayAnimation3(MultiAnimationHashes.AttackEnd)) // アニメーション再生
                .add(new Timer(4)) // 決められた時間アクションを停止
                .addThinkFinishedEvent(gotoWait); // 待機ステートに遷移
        }

        /// <summary>
        /// There is no visibility check here, so Run continues until Chase finishes, still adding
        /// to attackTimer.
        /// </summary>
        private void updateRun()
        {
            targetPos = playerPosition; // 攻撃対象の座標を設定して
            attackTimer += deltaTime; // 時間加算
        }

        private void gotoWait()
        {
            // ステートをWaitに遷移させる
            setState(ECState.Wait); // 移動が完了するとWaitのモーションに遷移する
        }

        private void attackSetup()
        {
            // Example: with the player at (100, 0) and the enemy at (0, 0), the normalized diff is
            // (1, 0), targetPos becomes (64, 0), and moveDirection is Atan2(0, 100) = 0 radians.
            var diff = playerPosition - position;
            targetPos = position + diff.normalized * 32 * 2;
            moveDirection = Mathf.Atan2(diff.y, diff.x);
        }

        private void updateWait()
        {

            if (!isFind)
            {
                return;
            }


            // Distance is checked before attackTimer advances, so Wait frames with a distant
            // player add nothing to it.
            if (getPlayerDistance() >= param.ChaseRange.block())
            {
                setState(ECState.Run);
                return;
            }

            attackTimer += deltaTime; // 時間加算

            // 攻撃間隔の時間を超えたのでAttackStartステートに遷移する
            if (attackTimer >= param.AttackTiming)
            {
                // attackTimer is reset at the start of the chain, not at its end.
                setState(ECState.AttackStart); attackTimer = 0;
                return;
            }
        }

        protected override void start()
        {
            base.start();
            setState(ECState.Wait);
        }
    }
}
