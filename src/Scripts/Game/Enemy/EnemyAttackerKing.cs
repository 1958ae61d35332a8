/*
 * Runs a boss enemy as a state machine, with a think table choosing which attack chain runs next.
 * Awake registers a chain of actions for each used EAKState, then builds the think tree. start
 * enters Wait. While waiting, once the player is found, updateWait advances the think timer and
 * lets the table pick a state. setupWait sets the table's level from remaining hp and difficulty,
 * and LateUpdate feeds it the player's XY distance and the frame time every frame, so the choice
 * depends on both. Attack chains end by calling think or a direction helper; onDie plays death
 * effects and sounds, switches to Die and sets an achievement flag.
 */
using System;
using System.Linq;
using app.bullet;
using app.character.action;
using app.enemy.action;
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using UniRx;
using UnityEngine;
using Chase = app.enemy.action.Chase;

namespace app
{
    /// <summary>
    /// State ids are the int values of EAKState. thinkTable, targetPos and moveDirection are the
    /// values shared between the state chains, the think tree and bullet creation.
    /// </summary>
    public class EnemyAttackerKing : Enemy
    {
        /// <summary>
        /// Static, so all instances share it; Awake fills it through createStateHash by ref.
        /// </summary>
        static int[] stateHashes;
        /// <summary>
        /// Seconds between repeated death sounds; onDie turns it into milliseconds, 0.3 * 1000 =
        /// 300.
        /// </summary>
        const float DieEffectInterval = 0.3f;
        int tackleCount { get; set; } = 0;

        /// <summary>
        /// Finish event of the Damage state, which sends the boss back to Wait.
        /// </summary>
        void gotoWait()
        {
            setState(EAKState.Wait);
        }

        /// <summary>
        /// Setup event of Wait, picking the think level and timer. Example: on Normal with hpRate
        /// 0.5, the test 0.5 &lt;= 0.5 holds, giving level 1 and a 30 timer; at hpRate 0.6 it gives
        /// level 0 and 60. Hard and Extra force level 1 whatever the hp.
        /// </summary>
        void setupWait()
        {
            int level = hpRate <= 0.5f ? 1 : 0;

            if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Hard ||
                Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Extra)
            {
                level = 1;
            }

            // The level decides which of the level(0) or level(1) tables built in setupThink are
            // eligible.
            thinkTable.level = level;
            if (level == 1)
            {
                thinkTable.setThinkTimer(30f);
            }
            else
            {
                thinkTable.setThinkTimer(60f);
            }
        }

        /// <summary>
        /// Finish event of most attack states, handing control back to the think table to choose or
        /// continue the next state.
        /// </summary>
        void think()
        {
            thinkTable.execute();
        }

        /// <summary>
        /// States are registered before setupThink builds the tree that refers to their ids. level
        /// comes from the SystemManager's bossLevel rather than a fixed value.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            cogOffset = 24f;
            level = Singleton<SystemManager>.Instance.bossLevel;
            autoDieDisabled = true;
            // createStateHash fills stateHashes from EAKState. Each chain below then ends in
            // think, a direct setState, or a helper such as setAttack, select, setupAttackD,
            // gotoWait or finishBossDie. Wait is the exception: it uses noAutoFinish and is driven
            // by updateWait.
            createStateHash<EAKState>(ref stateHashes);
        
            //gotoStateWAIT
            createState((int)EAKState.Wait).
                addSetupEvent(setupWait).
                add(new PlayAnimation(AnimationHashes.Wait)
                {
                    noAutoFinish = true
                }).
                addThinkEvent(updateWait);

            //stateDamage
            createState((int)EAKState.Damage).
                add(new PlayAnimation(AnimationHashes.Damage)).add(new Timer(120f)).
                addThinkFinishedEvent(gotoWait);

            //gotoStateRUN
            createState((int)EAKState.Run).
                addSetupEvent(() => targetPos = playerPosition).
                addThinkEvent(updateRun).
                add(new PlayAnimation(AnimationHashes.Run) { noWaitFinish = true }).
                add(new RequestCameraShake(PetChaseRange) { always = true }).
                add(new RequestCommonSE(3, 3) { loopTimer = 16f, always = true }).
                add(new Chase((AnimationHashes.Run, AnimationHashes.Run, AnimationHashes.Run), Extentions.block(PetChaseRange)) { singleAnimation = true }).
                addThinkFinishedEvent(think);
            
            //stateBossDie
            createState((int)EAKState.Die).
                add(new PlayAnimation(AnimationHashes.Die)).
                add(new Timer(120f)).
                addThinkFinishedEvent(finishBossDie);
            
            //stateABCStart
            createState((int)EAKState.AttackABCStart).
                add(new PlayAnimation(AttackABCStart)).
                add(new Timer(48f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(setAttack);
            
            //stateABCComboStart
            createState((int)EAKState.AttackABCComboStart).
                addSetupEvent(() => moveDirection = 0f).
                add(new PlayAnimation(AttackABCStart)).
                add(new Timer(48f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(think);
            
            //stateABCComboStartLeft
            createState((int)EAKState.AttackABCComboStartLeft).
                addSetupEvent(() => moveDirection = (float)Math.PI).
                add(new PlayAnimation(AttackABCStart)).
                add(new Timer(48f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(think);
            
            //stateSelectABC
            createState((int)EAKState.SelectABC).
                add(new PlayAnimation(AttackABCStart)).
                add(new Timer(48f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(select);

            // Faces right (moveDirection 0 radians) and hits with collision 3, placing object 0
            // two blocks out on x.
            createState((int)EAKState.AttackARight).
                addSetupEvent(() => moveDirection = 0f).
                add(new PlayAnimation(AnimationHashes.AttackA)).
                add(new RequestCameraShake(2.5f)).
                add(new RequestCollision(3)).
                add(new RequestCommonSE(3, 1)).
                add(new ActivateObject(0, new Vector3(Extentions.block(2f), 0f, 0f))).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);

            // Mirror of AttackARight with moveDirection π. AttackB and AttackC below use -π/2 and
            // π/2 with collisions 4 and 5.
            createState((int)EAKState.AttackALeft).
                addSetupEvent(() => moveDirection = (float)Math.PI).
                add(new PlayAnimation(AnimationHashes.AttackA)).
                add(new RequestCameraShake(2.5f)).
                add(new RequestCollision(3)).
                add(new RequestCommonSE(3, 1)).
                add(new ActivateObject(0, new Vector3(Extentions.block(2f), 0f, 0f))).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);

            //stateTackleAttackB
            createState((int)EAKState.AttackB).
                addSetupEvent(() => moveDirection = (float)-(Math.PI / 2)).
                add(new PlayAnimation(AnimationHashes.AttackB)).
                add(new RequestCameraShake(2.5f)).
                add(new RequestCollision(4)).
                add(new RequestCommonSE(3, 1)).
                add(new ActivateObject(0, new Vector3(Extentions.block(2f), 0f, 0f))).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);

            //stateTackleAttackC
            createState((int)EAKState.AttackC).
                addSetupEvent(() => moveDirection = (float)(Math.PI / 2)).
                add(new PlayAnimation(AnimationHashes.AttackC)).
                add(new RequestCameraShake(2.5f)).
                add(new RequestCollision(5)).
                add(new RequestCommonSE(3, 1)).
                add(new ActivateObject(0, new Vector3(Extentions.block(2f), 0f, 0f))).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);
            
            //stateMoveD
            createState((int)EAKState.AttackDStayStart).
                add(new PlayAnimation(AnimationHashes.AttackDStart)).
                add(new Timer(48f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(() => {
                    // The stay variant always goes straight on to AttackDStay, with no direction
                    // check.
                    setState(EAKState.AttackDStay);
                });

            // One Sequence holding Timer(10) and then RequestCollision(1), so the collision
            // request follows the timer instead of coming at the state's start. AttackDStay itself
            // ends on its own Timer(120).
            Sequence deltaXDelta = new Sequence().add(new Timer(10f), false).
                add(new RequestCollision(1) { always = true }, false);
            //stateMoveDStay
            createState((int)EAKState.AttackDStay).
                add(new RequestEffect(0)).
                add(new PlayAnimation(AnimationHashes.AttackD) { noFlip = true }).
                add(new RequestCommonSE(3, 2) { loopTimer = 20f, always = true }).
                add(deltaXDelta).
                add(new Timer(120f)).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);

            //stateMoveD1Start
            createState((int)EAKState.AttackDStart).
                add(new PlayAnimation(AnimationHashes.AttackDStart)).
                add(new Timer(48f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(setupAttackD);

            // The same timer-then-collision pair, built as a second instance for AttackD. Unlike
            // AttackDStay, AttackD has no Timer and moves with MoveReflect(3.2, 240).
            Sequence deltaXDelta_ = new Sequence().add(new Timer(10f), false).
                add(new RequestCollision(1) { always = true }, false);
            //stateMoveD1
            createState((int)EAKState.AttackD).
                add(new RequestEffect(0)).
                add(new PlayAnimation(AnimationHashes.AttackD) { noFlip = true }).
                add(new MoveReflect(3.2f, 240f)).
                add(new RequestCommonSE(3, 2) { loopTimer = 20f, always = true }).
                add(deltaXDelta_).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);

            //stateAttackEStart
            createState((int)EAKState.AttackEStart).
                addSetupEvent(setupAttackE).
                add(new PlayAnimation(AnimationHashes.AttackEStart)).
                add(new Timer(24f)).
                add(new AddTempStatus(CharacterTempStatus.AttackStart)).
                addThinkFinishedEvent(() =>
                {
                    // AttackEStart and AttackE both run setupAttackE, so the player's position is
                    // sampled again just before the bullet is created.
                    setState(EAKState.AttackE);
                });

            //stateAttackE1
            createState((int)EAKState.AttackE).
                addSetupEvent(setupAttackE).
                add(new RequestCommonSE(3, 2)).
                add(new PlayAnimation(AnimationHashes.AttackE)).
                add(new CreateBullet(0, false)).
                add(new AddTempStatus(CharacterTempStatus.Attack)).
                addThinkFinishedEvent(think);

            // Run last in Awake, so thinkTable is assigned before start and LateUpdate use it.
            setupThink();
        }

        /// <summary>
        /// Each member is cast to int and used as the state id in createState, setState and
        /// app.think.State.
        /// </summary>
        enum EAKState
        {
            Wait,
            Damage,
            Run,
            
            AttackABCStart,
            AttackABCComboStart,
            AttackABCComboStartLeft,
            AttackA,
            AttackB,
            AttackC,

            AttackDStayStart,
            AttackDStay,
            AttackDStart,
            AttackD,

            AttackEStart,
            AttackE,
            
            SelectABC,
            Die,
            AttackARight,
            AttackALeft,
        }

        /// <summary>
        /// Stores the player's centre of gravity in targetPos and turns moveDirection toward the
        /// player. onCreateBullet later copies that targetPos into the bullet.
        /// </summary>
        void setupAttackE()
        {
            targetPos = GameManager.player.cog;
            moveDirection = getPlayerDirection();
        }

        /// <summary>
        /// Finish event of SelectABC, choosing an attack from the four-way direction to the player,
        /// e.g. Up gives AttackC and Down gives AttackB. Any other direction value matches no case,
        /// and no new state is set.
        /// </summary>
        void select()
        {
            GameModel.Direction direction = GameModel.getDirection(getPlayerDirection());
            switch (direction)
            {
                case GameModel.Direction.Right:
                    setState(EAKState.AttackARight);
                    break;
                case GameModel.Direction.Left:
                    setState(EAKState.AttackALeft);
                    break;
                case GameModel.Direction.Up:
                    setState(EAKState.AttackC);
                    break;
                case GameModel.Direction.Down:
                    setState(EAKState.AttackB);
                    break;
            }
        }

        /// <summary>
        /// id is ignored; each bullet gets the targetPos last stored by setupAttackE.
        /// </summary>
        public override void onCreateBullet(int id, Bullet bul)
        {
            //AttackE1
            bul.targetPos = targetPos;
        }

        /// <summary>
        /// Hash of the animator state name shared by the ABC start, combo start and SelectABC
        /// states.
        /// </summary>
        static readonly int AttackABCStart = Animator.StringToHash("AttackABCStart");

        /// <summary>
        /// Finish event of AttackDStart. It switches to AttackD first and only then calls
        /// setTargetDirection.
        /// </summary>
        void setupAttackD()
        {
            setState(EAKState.AttackD);
            setTargetDirection();
        }

        /// <summary>
        /// The base handler runs first. autoDieDisabled is set in Awake, and the Die state's finish
        /// event calls finishBossDie.
        /// </summary>
        protected override void onDie(GameModel owner)
        {
            base.onDie(owner);

            requestEffect(1, 0f, false, true);
            // Plays sound 3,10 every 300 ms. AddTo binds the subscription to gameObject, so it is
            // disposed when that object is destroyed.
            Observable.Interval(TimeSpan.FromMilliseconds(DieEffectInterval * 1000)).Subscribe(_ =>
            {
                Singleton<SEManager>.Instance.RequestSE(3, 10);
            }).
                AddTo(gameObject);
            setState(EAKState.Die);
            Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.CaveBoss);
        }

        /// <summary>
        /// Finish event of AttackABCStart. Like select, but an if chain: Down gives AttackB, the
        /// zero Direction value gives AttackC, Right gives AttackARight and anything else
        /// AttackALeft, so it sets a state on every path.
        /// </summary>
        void setAttack()
        {
            GameModel.Direction direction = GameModel.getDirection(getPlayerDirection());
            if (direction == GameModel.Direction.Down)
            {
                setState(EAKState.AttackB);
            }
            else if (direction == 0)
            {
                setState(EAKState.AttackC);
            }
            else if (direction == GameModel.Direction.Right)
            {
                setState(EAKState.AttackARight);
            }
            else
            {
                setState(EAKState.AttackALeft);
            }
        }

        /// <summary>
        /// Think event of Run: moves the chase target to the player's current position each tick
        /// and advances the think timer.
        /// </summary>
        void updateRun()
        {
            targetPos = playerPosition;
            thinkTable.updateThinkTimer(deltaTime);
        }

        void updateWait()
        {
            // The think timer stays frozen until the player is found, so the boss idles in Wait.
            if (!isFind)
            {
                return;
            }
            thinkTable.updateThinkTimer(deltaTime);
            if (thinkTable.isThinkable)
            {
                // setAttackDirection runs before execute, ahead of the chosen state's setup.
                setAttackDirection();
                thinkTable.execute();
            }
        }

        /// <summary>
        /// Created in setupThink during Awake. setupWait sets its level, and LateUpdate sets
        /// targetDistance and drives update.
        /// </summary>
        app.think.Manager thinkTable { get; set; }


        /// <summary>
        /// Requests a shadow sized from a 48 base, then enters Wait, which runs setupWait for the
        /// first level and timer.
        /// </summary>
        protected override void start()
        {
            base.start();
            requestShadow();
            shadow.setBaseSize(48f);
            shadow.setSize(1f);
            setState(EAKState.Wait);
        }

        /// <summary>
        /// Builds the think tree from app.think nodes that name EAKState ids. State nodes are
        /// chained with sequence and ended in Wait; Random tables group them by level and distance;
        /// the tables are linked with next under one root.
        /// </summary>
        void setupThink()
        {
            thinkTable = new app.think.Manager(this);
            //AttackABCComboStart
            var rightTargetTask = new app.think.State((int)EAKState.AttackABCComboStart).
                conditional(() => GameModel.getDirection2(getPlayerDirection()) == GameModel.Direction2.Right);

            // Right-side combo: combo start facing 0, then A right, B, A left, C and Wait. It is
            // only chosen while getDirection2 reports the player on the right.
            rightTargetTask.
                sequence(new app.think.State((int)EAKState.AttackARight)).
                sequence(new app.think.State((int)EAKState.AttackB)).
                sequence(new app.think.State((int)EAKState.AttackALeft)).
                sequence(new app.think.State((int)EAKState.AttackC)).
                sequence(new app.think.State((int)EAKState.Wait));
            //その他
            var simpleAbc = new app.think.State((int)EAKState.AttackABCComboStartLeft).once();
            // Left-starting combo, marked once: combo start facing π, then A left, B, A right, C
            // and Wait.
            simpleAbc.
                sequence(new app.think.State((int)EAKState.AttackALeft)).
                sequence(new app.think.State((int)EAKState.AttackB)).
                sequence(new app.think.State((int)EAKState.AttackARight)).
                sequence(new app.think.State((int)EAKState.AttackC)).
                sequence(new app.think.State((int)EAKState.Wait)).
                setThinkTimer(120f);

            // abc offers both combos as one choice, with the right-side conditional combo listed
            // first.
            var abc = new app.think.Select().
                add(rightTargetTask).add(simpleAbc).once().setThinkTimer(120f);
            //stateSelectABC
            var selectAbc = new app.think.State((int)EAKState.SelectABC).
                once();
            // SelectABC defers the attack choice to select at run time, then returns to Wait.
            selectAbc.
                sequence(new app.think.State((int)EAKState.Wait)).
                setThinkTimer(120f);

            //stateEStart
            var eStart = new app.think.State((int)EAKState.AttackEStart).
                once(2);
            // On Normal the E chain fires twice in all before Wait; on other difficulties it fires
            // three times.
            if (Singleton<SystemManager>.Instance.setting.difficulty == GameDef.Difficulty.Normal)
            {
                eStart.
                    sequence(new app.think.State((int)EAKState.AttackEStart)).
                    sequence(new app.think.State((int)EAKState.Wait)).
                    setThinkTimer(120f);
            }
            else
            {
                eStart.
                    sequence(new app.think.State((int)EAKState.AttackEStart)).
                    sequence(new app.think.State((int)EAKState.AttackEStart)).
                    sequence(new app.think.State((int)EAKState.Wait)).
                    setThinkTimer(120f);
            }

            //stateMoveDStayStart
            var dStayStart = new app.think.State((int)EAKState.AttackDStayStart).
                once(1);
            // A single stay-D attack, then Wait.
            dStayStart.
                sequence(new app.think.State((int)EAKState.Wait)).
                setThinkTimer(120f);

            //stateMoveD1Start
            var d1Start = new app.think.State((int)EAKState.AttackDStart).
                once(1);
            // A single moving-D attack, then Wait.
            d1Start.
                sequence(new app.think.State((int)EAKState.Wait)).
                setThinkTimer(120f);

            //stateAttackEStart
            var eStart1 = new app.think.State((int)EAKState.AttackEStart).
                once(2);
            // Level-0 ranged pick: one AttackEStart then Wait, with a shorter 60 timer than the
            // other chains.
            eStart1.
                sequence(new app.think.State((int)EAKState.Wait)).
                setThinkTimer(60f);
            //Run
            var chase = new app.think.State((int)EAKState.Run);
            //Lv0
            //プレイヤーが遠い場合の攻撃
            var bossThinkTable_Level0 = new app.think.Random().
                level(0).
                distance(x => x >= Extentions.block(2f)).
                add(chase, 50f).                                //追跡
                add(eStart1, 30f);
            // Unlike bossThinkTable_Level0, this table has no distance filter; selectAbc and
            // dStayStart are each given 33.
            var bossThinkTable_AttackLevel0 = new app.think.Random().
                level(0).
                add(selectAbc, 33f).                        //挙動その0
                add(dStayStart, 33f);                       //挙動その1

            // Level-1 counterpart of the far table: chase 50, d1Start 20, and eStart 30, where
            // eStart fires more E attacks than eStart1.
            var bossThinkTable_Level1 = new app.think.Random().
                level(1).
                distance(x => x >= Extentions.block(2f)).
                add(chase, 50f).
                add(d1Start, 20f).
                add(eStart, 30f);
            // Level-1 counterpart of the attack table, with abc and d1Start each given 33.
            var bossThinkTable_AttackLevel1 = new app.think.Random().
                level(1).
                add(abc, 33f).
                add(d1Start, 33f);

            // Links the four tables with next in this order. Only the head is added to thinkTable,
            // so the other three are reached only through these links.
            bossThinkTable_Level0.
                next(bossThinkTable_AttackLevel0).
                next(bossThinkTable_Level1).
                next(bossThinkTable_AttackLevel1);
            thinkTable.add(bossThinkTable_Level0);
        }

        /// <summary>
        /// Runs after the base LateUpdate each frame.
        /// </summary>
        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Keeps the shadow under the boss.
            if (shadow != null) shadow.transform.position = position;
            if (isTempStatus(CharacterTempStatus.DieTriggered))
            {
                // Once the death is triggered, DieEnd is removed from the status each frame.
                subStatus(CharacterStatus.DieEnd);
            }

            // targetDistance is the XY distance to the player, which the distance(x => x >=
            // block(2)) filters test.
            thinkTable.targetDistance = playerPosition.lengthXY(position);
            thinkTable.update(deltaTime);
        }
    }
}
