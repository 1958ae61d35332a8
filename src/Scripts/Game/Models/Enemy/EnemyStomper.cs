/*
 * Defines an enemy that waits, winds up, then chases with its attack collision active for a set
 * time. Non-pet enemies act on their own once they detect the player and their idle countdown is
 * over. Pets follow when checkPetRun succeeds, use a longer chase range, and may keep chasing
 * after a run ends. Awake builds the states with a chase range of -1; Start rebuilds Run with
 * PetChaseRange only for pets.
 */
using app.enemy.action;
using app.gamemodel.action;
using DG.Tweening;
using UnityEngine;

namespace app
{
    public class EnemyStomper : Enemy
    {
        private float idleTimer { get; set; }


        public enum ESState
        {
            Wait,
            Damage,
            Run,
            AttackWait,
            Attack,
        }

        /// <summary>
        /// The hash table is static, so every instance shares one array filled by createStateHash
        /// with -1.
        /// </summary>
        private static int[] stateHashes;

        protected override void Awake()
        {
            base.Awake();

            this.createStateHash<ESState>(ref stateHashes, -1);

            createState(ESState.Wait)
                .add(new PlayAnimation3(MultiAnimationHashes.Wait) {noAutoFinish = true})
                .addThinkEvent(updateWait);

            createState(ESState.Damage)
                .add(new PlayAnimation3(MultiAnimationHashes.Damage))
                .add(new Timer(120))
                .add(new app.character.action.ApplyKnockBack())
                .addThinkFinishedEvent(() => { setState(ESState.Wait); });

            // Run is built in a separate method so that Start can rebuild it with a different
            // chase range for pets.
            setupRun(-1);

            createState(ESState.AttackWait)
                .add(new PlayAnimation3(MultiAnimationHashes.AttackWait))
                .add(new Timer(60))
                .add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .addThinkFinishedEvent(() => { setState(ESState.Run); });

            // The first wait always lasts the full IdleFrame before any attack.
            idleTimer = parameter.IdleFrame;
        }

        void setupRun(float range)
        {
            createState(ESState.Run)
                .add(new app.enemy.action.Chase(MultiAnimationHashes.Run, range))
                .add(new RequestCollision(1) {always = true})
                .add(new RequestEffect(0, true))
                .addSetupEvent(setupAttack)
                .addThinkEvent(updateAttack)
                .add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(finishAttack);
        }

        void setupAttack()
        {
            // The target and timer are reset on entry, so each run gets a full
            // AttackContinueFrame.
            targetPos = getTargetPosition();
            attackTimer = 0;
        }

        void finishAttack()
        {
            if (isPet)
            {
                setState(ESState.Wait);
                // 追跡可能距離なら継続して追う
                if (getTargetPosition().lengthXY(position) <= PetChaseRange)
                    onTraceFinished();
            }
            else
            {
                // A non-pet goes from AttackWait back to Run after 60, so runs and wind-ups repeat
                // until updateAttack stops them.
                setState(ESState.AttackWait);
            }
        }

        /// <summary>
        /// This fetches the parameters again on every access rather than caching them.
        /// </summary>
        EnemyStomperParameterResource parameter
        {
            get { return getParameter<EnemyStomperParameterResource>(); }
        }

        void updateAttack()
        {
            targetPos = getTargetPosition();
            attackTimer += deltaTime;

            // The run stops either when it has lasted long enough or as soon as the target is
            // lost, whichever comes first.
            if (attackTimer >= this.parameter.AttackContinueFrame
                || isFind == false)
            {
                attackTimer = 0;

                // Pets do not reload idleTimer, so after their first countdown they may follow
                // again as soon as checkPetRun succeeds.
                if (!isPet)
                    idleTimer = parameter.IdleFrame;

                setState(Enemy.State.Wait);
            }
        }

        void updateWait()
        {
            idleTimer -= deltaTime;

            if (isPet)
            {
                // petの場合は誰かが走ってるかどうかを確認してそれからつられて走る
                if (idleTimer <= 0 && checkPetRun())
                {
                    // patrolPosition is chosen before the wind-up, so it is ready when Run starts.
                    patrolPosition = getSafePosition();
                    setState(ESState.AttackWait);
                }
            }
            else
            {
                if (isFind && idleTimer <= 0)
                {
                    setState(ESState.AttackWait);
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            if (isPet)
            {
                // petなら追跡距離を伸ばすし、
                // ねらった人だけ狙わないように細工
                setupRun(PetChaseRange);
                attackRate = 0.01f;
            }
        }

        protected override void start()
        {
            base.start();
            setState(ESState.Wait);
        }
    }
}
