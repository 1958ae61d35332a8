/*
 * Drives a melee enemy with one animation set through Wait, Damage, Run, AttackWait and Attack
 * states, defined by the ESState enum. The private idleTimer sets the attack rhythm. Both Wait and
 * Run add to it on every think, even while the player is not found. Only the Attack state's
 * finalizer resets it. Once the timer reaches param.AttackTiming and the player is close enough, a
 * 40-step wind-up leads into an eased three-block lunge that homes on the player.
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
    public class EnemyKnightL :
        Enemy
    {
        public enum ESState
        {
            Wait,
            Damage,
            Run,
            AttackWait,
            Attack,
        }

        /// <summary>
        /// Keeps counting across Wait and Run, so the cadence is not restarted by switching between
        /// them.
        /// </summary>
        private float idleTimer { get; set; }

        protected override void Awake()
        {
            base.Awake();

            createStateList<ESState>();

            createState(ESState.Wait)
                .add(new PlayAnimation3(MultiAnimationHashes.Wait) {noAutoFinish = true})
                .addThinkEvent(updateWait);

            // This knight's stagger timer is 120 steps long.
            createState(ESState.Damage)
                .add(new PlayAnimation3(MultiAnimationHashes.Damage))
                .add(new Timer(120))
                .add(new ApplyKnockBack())
                .addThinkFinishedEvent(resetState);

            // The hit is requested 10 steps into the lunge, with always set on the collision
            // request.
            Sequence attackCollisionTiming = new Sequence()
                .add(new Timer(10), false)
                .add(new RequestCollision(2) {always = true}, false);

            // The sound repeats on a 14-step loopTimer while the three-block lunge runs over 60
            // steps with easing.
            createState(ESState.Attack)
                .add(new PlayAnimation3(MultiAnimationHashes.Attack))
                .add(new MoveStraight(Extentions.block(3), 60) {useEasing = true})
                .add(new RequestEffect(0, true))
                .add(new RequestCommonSE(3, 3) {loopTimer = 14, always = true})
                .add(attackCollisionTiming)
                .addSetupEvent(setupAttack)
                .addThinkEvent(updateAttack)
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(resetState)
                .addFinalizer(finalizeAttack);

            createState(ESState.Run)
                .add(new Chase(MultiAnimationHashes.Run, Extentions.block(param.ChaseRange)))
                .addSetupEvent(() => { targetPos = playerPosition; })
                .addThinkEvent(updateRun)
                .addThinkFinishedEvent(() => { setState(State.Wait); });

            // The facing is locked once on entry from getPlayerDirection and does not track the
            // player during the 40-step wind-up.
            createState(ESState.AttackWait)
                .addSetupEvent(attackStart)
                .add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
                .add(new Timer(40))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .addThinkFinishedEvent(() => { setState(ESState.Attack); });
        }

        void attackStart()
        {
            moveDirection = getPlayerDirection();
        }

        void finalizeAttack()
        {
            // Runs as the Attack state's finalizer, so the next attack again needs a full
            // param.AttackTiming.
            idleTimer = 0;
        }

        void updateRun()
        {
            // This increments before the isFind check, so time spent running out of sight still
            // counts.
            idleTimer += deltaTime;
            if (!isFind)
            {
                setState(State.Wait);
                return;
            }

            targetPos = playerPosition;
            // An attack from Run needs both conditions: the timer is due and the player is within
            // ChaseRange blocks.
            if (idleTimer >= param.AttackTiming && getPlayerDistance() <= Extentions.block(param.ChaseRange))
            {
                setState(ESState.AttackWait);
            }
        }

        void setupAttack()
        {
            targetPos = playerPosition;
            setHoming(Mathf.PI / 2);
        }

        void updateAttack()
        {
            // targetPos follows the player on every think, which lets the homing set in
            // setupAttack steer the lunge.
            targetPos = playerPosition;
            if (!isFind)
            {
                setState(State.Wait);
            }
        }

        void updateWait()
        {
            idleTimer += deltaTime;
            if (isFind)
            {
                // The comparison is strictly greater, so a player at exactly ChaseRange + 0.5
                // blocks stays in Wait.
                if (getPlayerDistance() > Extentions.block(param.ChaseRange + 0.5f))
                {
                    setState(ESState.Run);
                    return;
                }

                if (idleTimer >= param.AttackTiming)
                {
                    setState(ESState.AttackWait);
                }
            }
        }

        protected override void start()
        {
            base.start();
            setState(ESState.Wait);
        }
    }
}
