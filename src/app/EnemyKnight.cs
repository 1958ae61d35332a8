/*
 * Drives a shielded melee enemy through a state machine built in Awake, with Wait, Damage, Run,
 * AttackWait and Attack states. Each state adds two conditional actions: the normal animation or
 * chase when isNotShieldBreak holds, and the "NS" variant once isShieldBreak holds. shieldHP
 * starts at three quarters of maxHP in start. onDamageHit lets checkGuard absorb hits and spend
 * shieldHP, except while the knight is winding up or attacking. While the player is found, Wait
 * and Run add to attackTimer. Wait moves to Run or AttackWait, AttackWait always moves to Attack,
 * and Attack returns to Wait with the timer cleared.
 */
using app.bullet;
using app.character.action;
using app.enemy.action;
using app.gamemodel;
using app.gamemodel.action;
using UnityEngine;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyKnightSword :
        Enemy
    {
        private AttackerParameterResource parameter { get; set; }

        /// <summary>
        /// Hashes for the shield-broken animations. Each group of three is passed as an (R, U, D)
        /// tuple in the same place where the intact states use MultiAnimationHashes.
        /// </summary>
        static readonly int RunNS_R = Animator.StringToHash("RunNS_R");
        static readonly int RunNS_U = Animator.StringToHash("RunNS_U");
        static readonly int RunNS_D = Animator.StringToHash("RunNS_D");

        static readonly int DamageNS_R = Animator.StringToHash("DamageNS_R");
        static readonly int DamageNS_U = Animator.StringToHash("DamageNS_U");
        static readonly int DamageNS_D = Animator.StringToHash("DamageNS_D");

        static readonly int WaitNS_R = Animator.StringToHash("WaitNS_R");
        static readonly int WaitNS_U = Animator.StringToHash("WaitNS_U");
        static readonly int WaitNS_D = Animator.StringToHash("WaitNS_D");

        static readonly int AttackStartNS_R = Animator.StringToHash("AttackStartNS_R");
        static readonly int AttackStartNS_U = Animator.StringToHash("AttackStartNS_U");
        static readonly int AttackStartNS_D = Animator.StringToHash("AttackStartNS_D");

        static readonly int AttackNS_R = Animator.StringToHash("AttackNS_R");
        static readonly int AttackNS_U = Animator.StringToHash("AttackNS_U");
        static readonly int AttackNS_D = Animator.StringToHash("AttackNS_D");

        /// <summary>
        /// Guard durability, set in start and reduced only through the ref argument that
        /// onDamageHit passes to checkGuard. A value of zero or below switches every state to its
        /// NS variant.
        /// </summary>
        private float shieldHP;

        bool isShieldBreak()
        {
            // Exactly zero already counts as broken.
            return shieldHP <= 0;
        }

        bool isNotShieldBreak()
        {
            return !isShieldBreak();
        }

        protected override void Awake()
        {
            base.Awake();

            createStateList<State>();

            // The wait animation has noAutoFinish set, so this state ends only when updateWait
            // calls setState.
            createState(State.Wait)
                .conditional(new PlayAnimation3(MultiAnimationHashes.Wait) {noAutoFinish = true}, isNotShieldBreak)
                .conditional(
                    new PlayAnimation3((WaitNS_R, WaitNS_U, WaitNS_D)) {noAutoFinish = true},
                    isShieldBreak)
                .addThinkEvent(updateWait);

            // After the hit animation, a 60-step timer and knockback run, then resetState picks
            // the next state.
            createState(State.Damage)
                .conditional(new PlayAnimation3(MultiAnimationHashes.Damage), isNotShieldBreak)
                .conditional(
                    new PlayAnimation3((DamageNS_R, DamageNS_U, DamageNS_D)),
                    isShieldBreak)
                .add(new Timer(60))
                .add(new ApplyKnockBack())
                .addThinkFinishedEvent(resetState);


            // The hit is requested with collision 1 four timer steps into the swing, not at its
            // start.
            Sequence attackCollisionTiming = new Sequence()
                .add(new Timer(4), false)
                .add(new RequestCollision(1), false);

            // Homing of PI/2 is set on entry, then the knight steps one block forward over 14.
            // Weight 400 and NoKnockBack keep the lunge from being pushed back.
            createState(State.Attack)
                .addSetupEvent(() => { setHoming(Mathf.PI / 2); })
                .conditional(
                    new PlayAnimation3(MultiAnimationHashes.Attack),
                    isNotShieldBreak)
                .conditional(
                    new PlayAnimation3((
                        AttackNS_R,
                        AttackNS_U,
                        AttackNS_D)),
                    isShieldBreak)
                .add(new RequestCommonSE(3, 2))
                .add(new MoveStraight(Extentions.block(1f), 14))
                .add(attackCollisionTiming)

                .add(new SetWeight(400))
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack | Character.CharacterTempStatus.NoKnockBack))
                .addThinkFinishedEvent(() =>
                {
                    setState(Enemy.State.Wait);
                    // Clearing the timer here means the next attack needs a full
                    // param.AttackTiming of waiting or running again.
                    attackTimer = 0;
                });


            // Wind-up state. targetPos is captured once on entry and setAttackDirection fixes the
            // facing. After 24 timer steps it always hands over to Attack.
            createState(State.AttackWait)
                .conditional(
                    new PlayAnimation3(MultiAnimationHashes.AttackStart),
                    isNotShieldBreak)
                .conditional(
                    new PlayAnimation3((AttackStartNS_R, AttackStartNS_U, AttackStartNS_D)),
                    isShieldBreak)
                .addSetupEvent(() => { targetPos = playerPosition; })
                .add(new Timer(24))
                .add(new SetWeight(400))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart | Character.CharacterTempStatus.NoKnockBack))
                .addSetupEvent(setAttackDirection)
                .addThinkFinishedEvent(() => { setState(State.Attack); });

            // Chases within param.ChaseRange blocks and returns to Wait when the chase action
            // finishes.
            createState(State.Run)
                .conditional(
                    new Chase(MultiAnimationHashes.Run, Extentions.block(param.ChaseRange)),
                    isNotShieldBreak)
                .conditional(
                    new Chase((RunNS_R, RunNS_U, RunNS_D), Extentions.block(param.ChaseRange)),
                    isShieldBreak)
                .addSetupEvent(() => { targetPos = playerPosition; })
                .addThinkEvent(updateRun)
                .addThinkFinishedEvent(() => { setState(State.Wait); });
        }

        protected override void start()
        {
            base.start();
            // For example, a maxHP of 100 gives 75 shield points.
            shieldHP = maxHP * 3 / 4;
            setState(State.Wait, true);
        }

        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            // While isTempStatus reports the Attack or AttackStart flags, the guard is skipped and
            // every hit goes straight to base damage handling.
            if (!isTempStatus(Character.CharacterTempStatus.Attack | Character.CharacterTempStatus.AttackStart))
            {
                // A true result means the hit was guarded and base damage is not applied. shieldHP
                // is passed by ref so the guard can spend it.
                if (checkGuard(data, isDamage(), 1, ref shieldHP))
                {
                    return;
                }
            }

            base.onDamageHit(data, owner, partsID);
        }

        void updateRun()
        {
            // Losing sight of the player ends the chase immediately.
            if (!isFind)
            {
                setState(State.Wait);
                return;
            }

            targetPos = playerPosition;
            attackTimer += deltaTime;
        }

        void updateWait()
        {
            // attackTimer only grows while the player is found.
            if (!isFind)
            {
                return;
            }

            attackTimer += deltaTime;

            // Run starts at ChaseRange + 0.5 blocks or more. With a ChaseRange of 3, that is 3.5
            // blocks.
            if (getPlayerDistance() >= Extentions.block(param.ChaseRange + 0.5f))
            {
                setState(State.Run);
                return;
            }


            // The distance check comes first, so a far player triggers Run even when the timer is
            // already due.
            if (attackTimer >= param.AttackTiming)
            {
                setState(State.AttackWait);
            }
        }
    }
}
