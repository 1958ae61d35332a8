/*
 * Drives a large enemy that picks among three attack chains instead of one fixed attack. Chain A
 * runs A, B, C and then B again, one directed lunge after another. Chain D fades the body out,
 * teleports onto the player, slams down and may continue into chain C. Chain E throws a boomerang
 * bullet and waits until it is gone. Death is handled here rather than automatically: onDie enters
 * a Die state, and finishDie marks the end, drops a treasure box outside Arena mode and plays the
 * death effect. LateUpdate keeps the shadow under the body and applies the fade driven by
 * colorRate.
 */
using app.bullet;
using app.character.action;
using app.enemy.action;
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using UnityEngine;
using Chase = app.enemy.action.Chase;
using WaitUntil = app.gamemodel.action.WaitUntil;

namespace app
{
    public class EnemyKnightLoad :
        Enemy
    {
        enum EOState
        {
            Wait,
            Damage,
            Run,
            AttackAStart,
            AttackBStart,
            AttackCStart,
            AttackDStart,
            AttackEStart,
            AttackA,
            AttackB,
            AttackC,
            AttackD,
            AttackE,
            AttackEEnd,
            AttackB2,
            Die,
        }

        private int tackleCount { get; set; }

        static readonly int TackleStart = Animator.StringToHash("TackleStart");
        static readonly int TackleLoop = Animator.StringToHash("TackleLoop");
        static readonly int TackleEnd = Animator.StringToHash("TackleEnd");
        static readonly int TackleTurn = Animator.StringToHash("TackleTurn");


        private Bullet boomerang { get; set; }

        /// <summary>
        /// Fade amount for chain D. It rises during AttackDStart and falls during AttackD. When it
        /// is above zero, LateUpdate lerps the color from white toward clear by it. At 0.5 the
        /// result is (0.5, 0.5, 0.5, 0.5).
        /// </summary>
        private float colorRate { get; set; }

        protected override void Awake()
        {
            base.Awake();
            cogOffset = 16;
            // With automatic death disabled, onDie and the Die state below carry out the death
            // sequence.
            autoDieDisabled = true;
            createStateList<EOState>();

            createState(EOState.Wait)
                .add(new PlayAnimation(AnimationHashes.Wait) {noAutoFinish = true})
                .addThinkEvent(updateWait);

            // After a 120-step stagger the attack timer is cleared, so updateWait counts a full 60
            // again before picking a melee attack.
            createState(EOState.Damage)
                .add(new PlayAnimation(AnimationHashes.Damage))
                .add(new Timer(120))
                .addThinkFinishedEvent(() =>
                {
                    attackTimer = 0;
                    setState(EOState.Wait);
                });

            createState(EOState.Run)
                .addSetupEvent(() => { targetPos = playerPosition; })
                .add(new PlayAnimation(AnimationHashes.Run) {noWaitFinish = true})
                .add(new Chase((AnimationHashes.Run, AnimationHashes.Run, AnimationHashes.Run), Extentions.block(param.ChaseRange))
                {
                    singleAnimation = true
                })
                .addThinkEvent(updateRun)
                .addThinkFinishedEvent(() => { setState(EOState.Wait); });


            createState(EOState.Die)
                .add(new PlayAnimation(AnimationHashes.Die))
                .add(new Timer(120))
                .addThinkFinishedEvent(finishDie);

            // Chain A begins here. Each Start state turns toward the player on entry and hands
            // over to its attack when its animation finishes.
            createState(EOState.AttackAStart)
                .addSetupEvent(setPlayerDirection)
                .add(new PlayAnimation(AnimationHashes.AttackAStart))
                .add(new Timer(24))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .addThinkFinishedEvent(() => { setState(EOState.AttackA); });

            // Each lunge plays the sound, requests collision 1, shakes the camera and moves
            // PetChaseRange blocks along the locked direction.
            createState(EOState.AttackA)
                .add(new RequestCommonSE(3, 2))
                .add(new PlayAnimation(AnimationHashes.AttackA))
                .add(new RequestCollision(1))
                .add(new RequestCameraShake(2.5f, 0.2f))
                .add(new MoveStraight(Extentions.block(PetChaseRange), 10))
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(() => { setState(EOState.AttackBStart); });


            createState(EOState.AttackBStart)
                .addSetupEvent(setPlayerDirection)
                .add(new PlayAnimation(AnimationHashes.AttackBStart))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .addThinkFinishedEvent(() => { setState(EOState.AttackB); });

            createState(EOState.AttackB)
                .add(new PlayAnimation(AnimationHashes.AttackB))
                .add(new RequestCommonSE(3, 2))
                .add(new RequestCollision(1))
                .add(new MoveStraight(Extentions.block(PetChaseRange), 10))
                .add(new RequestCameraShake(2.5f, 0.2f))
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(() => { setState(EOState.AttackCStart); });

            createState(EOState.AttackCStart)
                .addSetupEvent(setPlayerDirection)
                .add(new PlayAnimation(AnimationHashes.AttackCStart))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .addThinkFinishedEvent(() => { setState(EOState.AttackC); });

            // AttackC adds 20 steps of wait before the final AttackB2 lunge, which returns to
            // Wait.
            createState(EOState.AttackC)
                .add(new PlayAnimation(AnimationHashes.AttackC))
                .add(new RequestCommonSE(3, 2))
                .add(new RequestCollision(1))
                .add(new MoveStraight(Extentions.block(PetChaseRange), 10))
                .add(new RequestCameraShake(2.5f, 0.2f))
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .wait(20)
                .addThinkFinishedEvent(() => { setState(EOState.AttackB2); });


            createState(EOState.AttackB2)
                .add(new PlayAnimation(AnimationHashes.AttackB))
                .add(new RequestCommonSE(3, 2))
                .add(new RequestCollision(1))
                .add(new MoveStraight(Extentions.block(PetChaseRange), 10))
                .add(new RequestCameraShake(2.5f, 0.2f))
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(() => { setState(EOState.Wait); });

            // Wind-up for the drop attack. The knight is invulnerable, and colorRate climbs every
            // update for 30 steps as the body fades.
            Sequence attackCollisionTimingD = new Sequence()
                .add(new PlayAnimation(AnimationHashes.AttackDStart), false)
                .add(new AddTempStatus(Character.CharacterTempStatus.NoDamage), false)
                .add(new GeneralEvent() {onUpdate = addColorRate, always = true}, true)
                .wait(30, true);

            createState(EOState.AttackDStart)
                .addSetupEvent(setupAttackD)
                .add(attackCollisionTimingD)
                .add(new RequestEffect(0))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .addThinkFinishedEvent(() => { setState(EOState.AttackD); });


            // Landing impact: 10 steps after it starts, collision 3 and a camera shake are
            // requested.
            Sequence retValue = new Sequence()
                .wait(10, false)
                .add(new RequestCollision(3), false)
                .add(new RequestCameraShake(2.5f, 0.2f));

            // The attack animation starts without waiting for it to finish while colorRate drains
            // for 15 steps. NoDamage is then added, and the end animation runs alongside the
            // landing sequence.
            Sequence attackCollisionTimingD2 = new Sequence()
                .add(new PlayAnimation(AnimationHashes.AttackD) {noWaitFinish = true}, false)
                .add(new RequestEffect(1))
                .add(new GeneralEvent() {onUpdate = subColorRate, always = true}, true)
                .wait(15, true)
                .add(new AddTempStatus(Character.CharacterTempStatus.NoDamage))
                .add(new PlayAnimation(AnimationHashes.AttackDEnd), false)
                .add(retValue);

            // The knight jumps straight onto the player's position on entry, with PressOff status
            // applied during the drop.
            createState(EOState.AttackD)
                .addSetupEvent(() => { position = playerPosition; })
                .add(new AddTempStatus(Character.CharacterTempStatus.PressOff))
                .add(attackCollisionTimingD2)
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(checkFallAttack);

            // The throw direction is taken here and reused by createBoomerang, because AttackE
            // does not aim again.
            createState(EOState.AttackEStart)
                .addSetupEvent(setPlayerDirection)
                .add(new PlayAnimation(AnimationHashes.AttackEStart))
                .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
                .wait(30)
                .addThinkFinishedEvent(() => { setState(EOState.AttackE); });

            // The state stays in AttackE until the boomerang field becomes null. Its finalizer
            // destroys a boomerang that is still in flight.
            createState(EOState.AttackE)
                .add(new RequestCommonSE(3, 2))
                .add(new PlayAnimation(AnimationHashes.AttackE))
                .add(createBoomerang)
                .add(new WaitUntil(() => boomerang == null))
                .add(new AddTempStatus(Character.CharacterTempStatus.Attack))
                .addThinkFinishedEvent(() => { setState(EOState.AttackEEnd); })
                .addFinalizer(destroyBoomerang);

            createState(EOState.AttackEEnd)
                .add(new PlayAnimation(AnimationHashes.AttackEEnd))
                .addThinkFinishedEvent(() => { setState(EOState.Wait); });
        }

        void checkFallAttack()
        {
            // If the player is within 2.5 blocks after the drop, the knight follows up with chain
            // C, which runs C, then B2, then Wait.
            if (getPlayerDistance() <= Extentions.block(2.5f))
            {
                setState(EOState.AttackCStart);
                return;
            }

            setState(EOState.Wait);
        }


        void addColorRate()
        {
            colorRate += deltaTime * 0.1f;
            // min caps the fade at 1, fully clear.
            colorRate = colorRate.min(1.0f);
        }

        void subColorRate()
        {
            // No lower bound is applied here. LateUpdate ignores values of zero or below.
            colorRate -= deltaTime * 0.1f;
        }

        void createBoomerang()
        {
            // Any earlier bullet is destroyed first, so at most one thrown by this method is
            // alive.
            destroyBoomerang();
            // Bullet 0 is spawned at the centre of gravity and flies along the direction locked by
            // AttackEStart.
            Bullet bullet = requestBullet(0, cog);
            bullet.moveDirection = moveDirection;
            boomerang = bullet;
        }

        void destroyBoomerang()
        {
            if (boomerang != null)
            {
                GameObject.Destroy(boomerang.gameObject);
            }
        }

        void setPlayerDirection()
        {
            moveDirection = getPlayerDirection();
        }

        void setupAttackD()
        {
            // The fade restarts from opaque on every drop attack.
            colorRate = 0;
            setPlayerDirection();
        }

        protected override void onDie(GameModel owner)
        {
            base.onDie(owner);
            // The boomerang is removed before the Die state starts, so it cannot outlive its
            // thrower.
            destroyBoomerang();
            setState(EOState.Die);
        }


        void finishDie()
        {
            addStatus(Character.CharacterStatus.DieEnd);

            // Arena mode gives no treasure box. Other modes get one at the death position, seeded
            // by randomSeed.
            if (Singleton<GameManager>.Instance.Mode != GameManager.GameMode.Arena)
            {
                Singleton<GameManager>.Instance.generateTreasureBoxUnique(position, randomSeed);
            }

            requestDieEffect();
        }

        void updateRun()
        {
            if (!isFind)
            {
                setState(State.Wait);
                return;
            }

            targetPos = playerPosition;

            attackTimer += deltaTime;
        }

        /// <summary>
        /// Decides from distance. Between ChaseRange + 0.5 and 4 blocks, the knight uses a ranged
        /// attack instead of running. With a ChaseRange of 2, that band is 2.5 to 4 blocks. Beyond
        /// 4 blocks it runs.
        /// </summary>
        void updateWait()
        {
            if (!isFind)
            {
                return;
            }

            float distance = getPlayerDistance();
            if (getPlayerDistance() >= Extentions.block(param.ChaseRange + 0.5f))
            {
                if (distance <= Extentions.block(4f))
                {
                    // If check succeeds at the rate given, the two ranged chains, drop and
                    // boomerang, are picked evenly.
                    if (AppRandom.check(AppRandom.freeRandom, 0.5f))
                    {
                        setState(EOState.AttackDStart);
                    }
                    else
                    {
                        setState(EOState.AttackEStart);
                    }

                    return;
                }

                setState(State.Run);
                return;
            }

            // attackTimer grows only while the player is close. The threshold of 60 is fixed and
            // does not come from param.AttackTiming.
            attackTimer += deltaTime;

            if (attackTimer >= 60)
            {
                attackTimer = 0;

                // With two checks at 0.5, chain A is picked half the time and chains D and E a
                // quarter of the time each.
                if (AppRandom.check(AppRandom.freeRandom, 0.5f))
                {
                    setState(EOState.AttackAStart);
                }
                else if (AppRandom.check(AppRandom.freeRandom, 0.5f))
                {
                    setState(EOState.AttackDStart);
                }
                else
                {
                    setState(EOState.AttackEStart);
                }
            }
        }

        protected override void start()
        {
            base.start();

            requestShadow();
            // The shadow's base size is 48 at scale 1. LateUpdate keeps it under the body on every
            // frame.
            shadow.setBaseSize(48);
            shadow.setSize(1);

            setState(EOState.Wait);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (shadow != null)
            {
                shadow.transform.position = position;
            }


            // The fade is applied only during the two drop states and only while colorRate is
            // positive.
            if (isState(EOState.AttackD) || isState(EOState.AttackDStart))
            {
                if (colorRate > 0)
                {
                    setColor(Color.Lerp(Color.white, Color.clear, colorRate));
                }
            }

            // While the DieTriggered temp status is set, the DieEnd status is removed again on
            // every frame.
            if (isTempStatus(Character.CharacterTempStatus.DieTriggered))
            {
                subStatus(Character.CharacterStatus.DieEnd);
            }
        }
    }
}
