/*
 * Runs a slime enemy as a state machine set up in Awake with the shared Enemy.State values.
 * Outside the tutorial it acts only while the player is seen. A non-pet slime chases beyond
 * ChaseRange and attacks when attackTimer reaches AttackTiming, through a 24-tick AttackWait and
 * then Attack. A pet slime instead runs once checkPetRun allows it, after patrolPosition is set
 * from getSafePosition. Each finished Run also calls onTraceFinished.
 */
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using UnityEngine;
using Character = app.Character;
using Chase = app.enemy.action.Chase;

namespace app
{
    // ★スライム
    public partial class EnemySlime : Enemy
    {

        /// <summary>
        /// Assigned in Start; updateWait reads ChaseRange and AttackTiming from it.
        /// </summary>
        EnemySlimeParameterResource parameter { get; set; }


        protected override void Awake()
        {
            base.Awake();

            createStateHash<Enemy.State>(ref stateHashes); // ステートを登録

            createState(State.Wait)
                .add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true }) // アニメーション再生
                .addThinkEvent(updateWait); // 毎フレーム実行
            // 60 ticks with knockback, then back to Wait; attackTimer is not reset.
            createState(State.Damage)
                .add(new PlayAnimation(AnimationHashes.Damage)) // アニメーション再生
                .add(new Timer(60)) // 決められた時間アクションを停止
                .add(new ApplyKnockBack()) // 吹き飛ばしの移動を加える
                .addThinkFinishedEvent(()=>
                {
                    setState(State.Wait);
                });
            // Waits 6 ticks (3 + 3) and then requests collision 1, so the hit appears only after
            // the attack animation has started.
            var disableCollision = new Sequence()
                .add(new Timer(3 + 3)) // 6フレーム待機
                .add(new RequestCollision(1));
            // When Attack finishes, attackTimer resets, so the next attack waits a full
            // AttackTiming.
            createState(State.Attack)
                .add(new PlayAnimation3(MultiAnimationHashes.Attack)) // アニメーション再生
                .add(disableCollision)
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack |
                Character.CharacterTempStatus.NoKnockBack)) // 自身の一時的なステータスを追加する
                .addThinkFinishedEvent(()=>
                {
                    setState(State.Wait); attackTimer = 0;
                });
            // targetPos comes from getTargetPosition at entry. The wind-up then lasts 24 ticks (4
            // + 20) before Attack.
            createState(State.AttackWait)
                .add(new PlayAnimation(MultiAnimationHashes.AttackWaitS)) // アニメーション再生
                .addSetupEvent(() =>
                {
                    targetPos = getTargetPosition(); // 攻撃対象の座標を設定して
                })
                .add(new Timer(4 + 20)) // 決められた時間アクションを停止
                .addSetupEvent(setAttackDirection) // ターゲットの方向を向く
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart |
                Character.CharacterTempStatus.NoKnockBack)) // 自身の一時的なステータスを追加する
                .addThinkFinishedEvent(()=>
                {
                    setState(State.Attack);
                });
            createState(State.Run)
                .add(new Chase(MultiAnimationHashes.Run, 32)) // 対象に向けて移動する, 32フレームで移動完了
                .addSetupEvent(() =>
                {
                    targetPos = getTargetPosition(); // 攻撃対象の座標を設定して
                })
                .addThinkEvent(updateRun) // 毎フレーム実行
                .addThinkFinishedEvent(onRunFinished);
        }

        /// <summary>
        /// Runs on every Chase completion, whether it started from the pet branch or the chase
        /// branch, and calls onTraceFinished after switching to Wait.
        /// </summary>
        private void onRunFinished()
        {
            // ステートをWaitに遷移させる
            setState(State.Wait);
            // 移動完了通知
            onTraceFinished();
        }

        private void updateRun()
        {
            // During the tutorial, the chase continues even while the player is unseen.
            if (!Singleton<SystemManager>.Instance.isTutorial && !isFind)
            {
                // プレイヤーが見えなくなったのでWaitステートに遷移する
                setState(State.Wait);
                return;
            }

            // Refreshed each frame from getTargetPosition, the same source that Run's setup uses.
            targetPos = getTargetPosition(); // 攻撃対象の座標を更新
            attackTimer += deltaTime; // 時間加算
        }

        private void updateWait()
        {

            if (!Singleton<SystemManager>.Instance.isTutorial && !isFind)
            {
                return;
            }
            // The pet branch neither advances attackTimer nor enters AttackWait.
            if (isPet)
            {
                if (checkPetRun())
                {
                    // patrolPosition is set before Run starts, and Run's setup then reads
                    // getTargetPosition.
                    patrolPosition = getSafePosition(); // プレイヤーから離れた場所に向かう
                                                        // ステートを更新する
                    setState(State.Run);
                    return;
                }
            }
            else
            {
                attackTimer += deltaTime; // 時間加算

                // プレイヤーが見えていて一定距離を超えたのでRunステートに遷移する
                if (getPlayerDistance() >= parameter.ChaseRange.block())
                {
                    setState(State.Run);
                    return;
                }

                // 攻撃間隔の時間を超えたのでAttackステートに遷移する
                if (attackTimer >= parameter.AttackTiming) // 60 = 1sec
                {
                    setState(State.AttackWait);
                }
            }
        }

        public override void requestFootStep()
        {
            requestSE(0, 0);
        }

        // 初期化する
        protected override void Start()
        {
            // parameter stays unassigned until this runs, and updateWait dereferences it.
            base.Start();
            parameter = getParameter<EnemySlimeParameterResource>();
        }
    }
}
