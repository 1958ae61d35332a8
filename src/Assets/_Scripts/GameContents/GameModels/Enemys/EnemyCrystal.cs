/*
 * Controls a crystal enemy that fires bullet patterns. Every 10 time units, updateWall tests the
 * line from the player to the crystal against stage walls. Wait and Run combine that flag with the
 * distance to the player to choose between chasing and calling checkAttack. checkAttack counts
 * attackTimer down and picks one of four wind-up states, each of which leads to its attack state
 * and then back to Wait. Update eases motionSpeed according to the current temp status, and
 * onCreateBullet records up to three created bullets in orbital, which decides whether pattern C
 * may be picked.
 */
using app.enemy.action;
using app.gamemodel.action;
using app.character.action;
using app.bullet;
using app.manager;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyCrystal : Enemy
    {
        /// <summary>
        /// Slots are filled in order by onCreateBullet; checkAttack counts the array as empty only
        /// when all three are null.
        /// </summary>
        Bullet[] orbital = new Bullet[3];
        enum ECState
        {
            Wait,
            Damage,
            Run,
            AttackStartA,
            AttackStartB,
            AttackStartC,
            AttackStartD,
            AttackA,
            AttackB,
            AttackC,
            AttackD,
        }

        protected override void Awake()
        {
            base.Awake();
            cogOffset = 32;
            createStateList<ECState>(-1);

            // The Damage temp status held during this state's 60-unit timer is what makes Update
            // slow motionSpeed toward 0.
            createState(ECState.Damage)
                .add(new AddTempStatus(CharacterTempStatus.Damage))
                .add(new Timer(60))
                .addThinkFinishedEvent(() => {
                    setState(ECState.Wait);
                });

            createState(ECState.Wait)
                .add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true })
                .addThinkEvent(updateWait);

            createState(ECState.Run)
                .addSetupEvent(()=> {
                    targetPos = playerPosition;
                })
                .addThinkEvent(updateRun)
                .add(new Chase(MultiAnimationHashes.Wait, param.ChaseRange.block()) { noAnimation = true, customCondition = isNoWall })
                .addThinkFinishedEvent(() => {
                    setState(ECState.Wait);
                });

            createState(ECState.AttackStartA)
                .add(new AddTempStatus(CharacterTempStatus.AttackStart))
                .add(new Timer(60))
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.AttackA);
                });

            createState(ECState.AttackStartB)
                .add(new AddTempStatus(CharacterTempStatus.AttackStart))
                .add(new Timer(60))
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.AttackB);
                });

            createState(ECState.AttackStartC)
                .add(new AddTempStatus(CharacterTempStatus.AttackStart))
                .add(new Timer(60))
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.AttackC);
                });

            createState(ECState.AttackStartD)
                .add(new AddTempStatus(CharacterTempStatus.AttackStart))
                .add(new Timer(60))
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.AttackD);
                });

            // Pattern A fires four type-0 bullets, 20 units apart, at rotation offsets of ±3π/4
            // and then ±5π/8; AttackA points moveDirection at the player on setup.
            Sequence seq = new Sequence()
                    .add(new CreateBullet(0) { rotOffset = (float)System.Math.PI * 3f / 4f })
                    .add(new Timer(20))
                    .add(new CreateBullet(0) { rotOffset = -(float)System.Math.PI * 3f / 4f })
                    .add(new Timer(20))
                    .add(new CreateBullet(0) { rotOffset = (float)System.Math.PI * 5f / 8f })
                    .add(new Timer(20))
                    .add(new CreateBullet(0) { rotOffset = -(float)System.Math.PI * 5f / 8f });


            createState(ECState.AttackA)
                .addSetupEvent(()=> {moveDirection = getPlayerDirection();})
                .add(new AddTempStatus(CharacterTempStatus.Attack))
                .add(seq)
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.Wait);
                });
            
            Sequence seq2 = new Sequence();

            // Each of the 12 steps turns moveDirection by π/6 before firing, so the 12 bullets
            // cover a full turn (12 × 30° = 360°), starting 30° past the player direction, one
            // every 4 units.
            for (int i = 0; i < 12; ++i)
            {
                seq2.add(new AddMoveDirection((float)(System.Math.PI / 6)))
                    .add(new CreateBullet(1), true)
                    .add(new Timer(4));
            }

            createState(ECState.AttackB)
                .addSetupEvent(()=> { moveDirection = getPlayerDirection(); })
                .add(new AddTempStatus(CharacterTempStatus.Attack))
                .add(seq2)
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.Wait);
                });

            var attackC =  createState(ECState.AttackC)
                .add(new AddTempStatus(CharacterTempStatus.Attack))
                .add(new CreateBullet(2){ rotOffset = 4.1908846f});
            // Pattern C fires three type-2 bullets together: one at each of the two opposite
            // offsets and one with no offset.
            attackC.add(new CreateBullet(2) { rotOffset = -4.1908846f })
                    .add(new CreateBullet(2) )
                .add(new Timer(60))
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.Wait);
                });

            // Same as seq2 with the turn reversed, so AttackD sweeps the circle the other way.
            Sequence seq3 = new Sequence();

            for (int i = 0; i < 12; ++i)
            {
                seq3.add(new AddMoveDirection((float)-(System.Math.PI/6)))
                    .add(new CreateBullet(1), true)
                    .add(new Timer(4));
            }

            createState(ECState.AttackD)
                .addSetupEvent(()=> { moveDirection = getPlayerDirection(); })
                .add(new AddTempStatus(CharacterTempStatus.Attack))
                .add(seq3)
                .addThinkFinishedEvent(() =>
                {
                    setState(ECState.Wait);
                });
        }

        bool isNoWall()
        {
            return false == isWall;
        }

        protected override void Update() {
            base.Update();
            updateWall();
            // Attacking raises motionSpeed by 0.05 per deltaTime unit up to 3, damage lowers it by
            // 0.1 per unit down to 0, and otherwise it returns to 1 at 0.1 per unit. For example,
            // going from 1 to 3 during an attack takes 40 units, and coming back from 3 to 1 takes
            // 20.
            if (isTempStatus(CharacterTempStatus.Attack | CharacterTempStatus.AttackStart))
            {
                var s = motionSpeed;
                if (s < 3)
                {
                    s += deltaTime * 0.05f;
                    s = s.min(3);
                    motionSpeed = s;
                    
                }
            }
            else if (isTempStatus(CharacterTempStatus.Damage))
            {
                var s = motionSpeed;
                if (s > 0)
                {
                    s -= deltaTime * 0.1f;
                    s = s.max(0);
                    motionSpeed = s;
                }
            }
            else
            {
                var s = motionSpeed;
                if (s > 1)
                {
                    s -= deltaTime * 0.1f;
                    s = s.max(1);
                    motionSpeed = s;
                }
                else if(s < 1)
                {
                    s += deltaTime * 0.1f;
                    s = s.min(1);
                    motionSpeed = s;
                }
            }
        }


        public override void onCreateBullet(int id, Bullet bul) {
            base.onCreateBullet(id, bul);
            // Stores the bullet in the first free slot; once all three slots are taken, later
            // bullets are not recorded.
            for (int i = 0; i < 3; ++i)
            {
                if (orbital[i] == null)
                {
                    orbital[i] = bul;
                    break;
                }
            }
        }

        void updateRun()
        {
            if (false == isFind) {
                setState(ECState.Wait);
                return;
            }
            targetPos = playerPosition;

            // Attacks are considered only while no wall lies between the player and the crystal.
            if (false == isWall)
            {
                checkAttack();
            }
        }

        void checkAttack()
        {
            attackTimer -= deltaTime;

            if (attackTimer <= 0)
            {
                // Reset before choosing, so the next choice comes 120 units later whichever
                // pattern is picked.
                attackTimer = 120;
                // The first check always reaches this test, and later ones reach it with a 33%
                // chance; count == 3 below means every orbital slot is empty.
                if (firstCreate == false || AppRandom.check(AppRandom.freeRandom, .33f))
                {
                    firstCreate = true;
                    int count = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        if (orbital[i] == null)
                        {
                            ++count;
                        }
                    }

                    if (count == 3)
                    {
                        setState(ECState.AttackStartC);
                        return;
                    }
                }

                // Falling through these checks gives A 50%, B 25% and D 25%.
                if (AppRandom.check(AppRandom.freeRandom, .5f))
                {
                    setState(ECState.AttackStartA);
                }
                else if (AppRandom.check(AppRandom.freeRandom, .5f))
                {
                    setState(ECState.AttackStartB);
                }
                else
                {
                    setState(ECState.AttackStartD);
                }
            }
        }

        bool isWall
        {
            get;
            set;
        }
        float wallCheckTimer
        {
            get;
            set;
        }

        private bool firstCreate
        {
            get;
            set;
        }

        void updateWall()
        {
            wallCheckTimer -= deltaTime;
            if (wallCheckTimer <= 0)
            {
                // Adding instead of assigning keeps the 10-unit cadence when a frame overshoots;
                // for example, a timer at -0.5 becomes 9.5.
                wallCheckTimer += 10;

                // Number of whole 16-unit steps between the player's center of gravity and the
                // crystal. When they are less than 16 units apart this is 0, and isWall is set to
                // false.
                var length = (int)(GameManager.player.cog.lengthXY(position) / 16f);
                if (Singleton<GameManager>.Instance.stagegenerator != null && length > 0)
                {
                    isWall = Singleton<GameManager>.Instance.stagegenerator.checkWall(
                        GameManager.player.cog,
                        position,
                        length);
                }
                else
                {
                    isWall = false;
                }
            }
        }

        protected override void onItemDrop()
        {
            // In Arena mode nothing is dropped, and the base drop is never called.
            if (Singleton<GameManager>.Instance.Mode != GameManager.GameMode.Arena) {
                Singleton<GameManager>.Instance.generateTreasureBoxUnique(position, randomSeed, false);
            }
        }

        void updateWait()
        {
            if (false == isFind)
            {
                return;
            }
            // Compares squared distances, so no square root is needed. Being beyond ChaseRange
            // plus half a block, or having a wall in the way, makes the crystal chase instead of
            // attacking.
            var d = playerPosition.lengthXYSq(position);
            if (d >= (param.ChaseRange + 0.5f).block().sq() || isWall)
            {
                setState(ECState.Run);
                return;
            }
            if (isWall == false)
            {
                checkAttack();
            }
        }
    }
}
