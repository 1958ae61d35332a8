/*
 * Runs a shield-carrying enemy as a per-frame state machine set up in Awake. Each ESState gets
 * actions such as animation, timers, movement and collision, plus think callbacks, and its
 * finished callback picks the next state. While shieldHP is above zero the enemy cycles through
 * Wait, Run, AttackWait and Attack. Once shieldHP is zero or less it moves to WaitB and DamageB,
 * and goes to Escape when the player comes within EscapeRange. Start loads parameter, which
 * start() needs to size shieldHP from maxHP.
 */
using System;
using app.gamemodel.action;
using app.enemy.action;
using app.character.action;
using Character = app.Character;
using System.Runtime.CompilerServices;
using Chase = app.enemy.action.Chase;

namespace app
{
    // ★シールダー
    public partial class EnemyShielder : Enemy
    {
        /// <summary>
        /// Guard budget, set to ShieldHPRate × maxHP and handed by ref to checkGuard. At zero or
        /// below, Wait and damage handling switch to the B states.
        /// </summary>
        float shieldHP;
        /// <summary>
        /// Cooldown for Wait: it grows on every Wait frame and is reset to 0 after an attack, so no
        /// chase or attack starts until it passes 120.
        /// </summary>
        float noChaseTimer { get; set; }

        /// <summary>
        /// Read by start(), updateWait and updateWaitB, so it must be assigned in Start before any
        /// of them run.
        /// </summary>
        ShielderParameterResource parameter { get; set; }

        protected override void Awake()
        {
            base.Awake();

            createStateHash<ESState>(ref stateHashes); // ステートを登録

            createState(ESState.Wait)
                .add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true }) // アニメーション再生
                .addThinkEvent(updateWait); // 毎フレーム実行
            createState(ESState.WaitB)
                .add(new PlayAnimation3(WaitB) { noAutoFinish = true }) // アニメーション再生
                .addThinkEvent(updateWaitB); // 毎フレーム実行
            createState(ESState.Escape)
                .add(new Chase(RunB, 32) { })
                .addThinkEvent(updateEscape) // 毎フレーム実行
                .addThinkFinishedEvent(()=>
                {
                    // ステートをWaitに遷移させる
                    setState(Enemy.State.Wait);
                });
            // Hit reaction while the shield holds: a 60-tick timer, then back to Wait. attackTimer
            // keeps its value.
            createState(ESState.Damage)
                .add(new PlayAnimation3(MultiAnimationHashes.Damage)) // アニメーション再生                                                                                                                                                                        // 決められた時間アクションを停止
                .add(new Timer(60)) // 待機時間
                .addThinkFinishedEvent(()=>
                {

                    setState(ESState.Wait, false);
                });
            // Hit reaction once the shield is spent; it returns to WaitB rather than Wait, so the
            // enemy stays in the shieldless loop.
            createState(ESState.DamageB)
                .add(new PlayAnimation3(DamageB)) // アニメーション再生                                                                                                                                                                        // 決められた時間アクションを停止
                .add(new Timer(60)) // 待機時間
                .addThinkFinishedEvent(()=>
                {

                    setState(ESState.WaitB, false);
                });

            // Dash of 2 blocks at speed 10 with collision 1 raised. On finish both timers reset,
            // which restarts the 120-tick cooldown in Wait.
            createState(ESState.Attack)
                .add(new PlayAnimation3(MultiAnimationHashes.Attack)) // アニメーション再生
                .add(new MoveStraight(2.block(), 10f)) // 現在のスピードから指定スピードまで加速
                .add(new RequestCollision(1)) // 判定の表示を発生させる
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack)) // 自身の一時的なステータスを追加する
                .addSetupEvent(setTargetDirection) // ターゲットの方向を向く
                .addThinkFinishedEvent(()=>
                {
                    // ステートをWaitに遷移させる
                    setState(ESState.Wait, false);
                    attackTimer = 0;
                    noChaseTimer = 0;
                });
            // Wind-up: targetPos is captured from the player at entry and is not refreshed during
            // the 24 ticks before Attack.
            createState(ESState.AttackWait)
                .add(new PlayAnimation3(MultiAnimationHashes.AttackWait)) // アニメーション再生
                .addSetupEvent(() =>
                {
                    targetPos = playerPosition; // 攻撃対象の座標を設定して
                })
                .add(new Timer(24)) // 決められた時間アクションを停止
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart)) // 自身の一時的なステータスを追加する
                .addSetupEvent(setAttackDirection) // ターゲットの方向を向く
                .addThinkFinishedEvent(()=>
                {
                    // ステートをAttackに遷移させる
                    setState(ESState.Attack, false);
                });
            // Chase toward targetPos. updateRun keeps targetPos on the player each frame, and a
            // finished Chase returns to Wait.
            createState(ESState.Run)
                .add(new Chase(MultiAnimationHashes.Run, 32)) // 対象に向けて移動する, 32フレームで移動完了
                .addSetupEvent(() =>
                {
                    targetPos = playerPosition; // 攻撃対象の座標を設定して
                })
                .addThinkEvent(updateRun) // 毎フレーム実行
                .addThinkFinishedEvent(() =>
                {

                    // ステートをWaitに遷移させる
                    setState(ESState.Wait, false);
                }); // 移動が完了するとWaitのモーションに遷移する
        }

        private void updateRun()
        {
            // Losing sight of the player aborts the chase at once.
            if (!isFind)
            {
                // プレイヤーが見えなくなったのでWaitステートに遷移する
                setState(ESState.Wait, false);

                return;
            }
            targetPos = playerPosition;
            // Time spent running also counts toward the next attack.
            attackTimer += deltaTime;

        }

        private void updateWait()
        {

            // Shield spent: leave the normal loop for WaitB before any timer advances.
            if (shieldHP <= 0)
            {
                setState(ESState.WaitB, false);
                return;

            }
            // Counted before the visibility check, so the cooldown also runs out while the player
            // is unseen.
            noChaseTimer += deltaTime;
            if (!isFind)
            {
                return;
            }

            // Example: right after an attack noChaseTimer is 0. If each frame adds 1, it takes 121
            // frames here before chasing or attacking can start.
            if (noChaseTimer <= 120)
            {
                return;
            }
            attackTimer += deltaTime;


            // Distance wins over timing: at or beyond ChaseRange blocks the enemy runs, even if
            // attackTimer is already due.
            if (getPlayerDistance() >= parameter.ChaseRange.block())
            {
                setState(ESState.Run, false);
                return;
            }

            if (attackTimer >= parameter.AttackTiming)
            {
                setState(ESState.AttackWait, false);

            }
        }

        /// <summary>
        /// Animator hash triple for the WaitB animation, passed to PlayAnimation3.
        /// </summary>
        private static readonly ValueTuple<int, int, int> WaitB = (
            UnityEngine.Animator.StringToHash("WaitRB"),
            UnityEngine.Animator.StringToHash("WaitUB"),
            UnityEngine.Animator.StringToHash("WaitDB")
        );
        /// <summary>
        /// Hash triple used by Chase in the Escape state.
        /// </summary>
        private static readonly ValueTuple<int, int, int> RunB = (
            UnityEngine.Animator.StringToHash("RunRB"),
            UnityEngine.Animator.StringToHash("RunUB"),
            UnityEngine.Animator.StringToHash("RunDB")
        );

        /// <summary>
        /// Hash triple played by the DamageB state.
        /// </summary>
        private static readonly ValueTuple<int, int, int> DamageB = (
            UnityEngine.Animator.StringToHash("DamageRB"),
            UnityEngine.Animator.StringToHash("DamageUB"),
            UnityEngine.Animator.StringToHash("DamageDB")
        );

        private void updateEscape()
        {
        }

        private void updateWaitB()
        {

            // In WaitB nothing happens until the player is seen; after that, only distance
            // matters.
            if (!isFind)
            {
                return;
            }

            // A player within EscapeRange blocks triggers Escape through setEscape, with the
            // ESState value cast to int.
            if (getPlayerDistance() <= parameter.EscapeRange.block())
            {
                setEscape((int)ESState.Escape);
                return;

            }

        }

        /// <summary>
        /// Each hit first goes through checkGuard with the shield budget. When checkGuard returns
        /// true, the base damage handling is skipped entirely.
        /// </summary>
        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {

            if (checkGuard(data, isDamage(), (int)ESState.DamageB, ref shieldHP))
            {
                return;
            }

            base.onDamageHit(data, owner, partsID);
        }

        protected override void setDamageState()
        {
            // Once shieldHP is spent, the shieldless reaction DamageB is chosen; otherwise the
            // base class decides.
            if (shieldHP <= 0)
            {
                setState(ESState.DamageB, false);
                return;
            }
            base.setDamageState();
        }

        protected override void start()
        {
            base.start();
            // Example: ShieldHPRate 0.3 and maxHP 200 give a shieldHP of 60. This needs parameter,
            // which is assigned in Start.
            shieldHP = parameter.ShieldHPRate * maxHP;
        }

        protected override void Start()
        {
            base.Start();
            // Loads the parameters that start() and the Wait and WaitB checks read.
            parameter = getParameter<ShielderParameterResource>();
        }
    }
}
