/*
 * Runs a fish enemy's state machine: it patrols random points in its room, chases the player on
 * sight, winds up, darts straight at the player and returns to Wait, with a knockback state for
 * damage. start looks up the room and begins patrolling. Patrol's finished event calls setupPatrol
 * again, so the fish keeps picking new points until it finds the player. Losing the player in Run
 * or Wait also returns it to patrol.
 */
using UnityEngine;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyFish : Enemy
    {
        private StageGenerator.Room room { get; set; }
        private int roomIndex { get; set; }
        protected override void Awake()
        {
            base.Awake();
            createStateList<State>();

            // noAutoFinish keeps the idle animation from ending Wait, so Wait lasts until
            // updateWait changes state.
            var pose_idle_anime = new PlayAnimation3(MultiAnimationHashes.Run){noAutoFinish = true};
            createState(State.Wait).add(pose_idle_anime).addThinkEvent(updateWait);
            createState(State.Damage).add(new PlayAnimation3(MultiAnimationHashes.Damage))
                                     .add(new Timer(120))
                                     .add(new ApplyKnockBack())
                                     .addThinkFinishedEvent(()=>{ setState(State.Wait); });
            // The attack moves the fish 2 blocks over 30 with collision 1 on throughout, then
            // clears attackTimer on the way back to Wait.
            createState(State.Attack).add(new PlayAnimation3(MultiAnimationHashes.Attack))
                                          .add(new RequestCollision(1){always = true})
                                          .add(new MoveStraight(Extentions.block(2),30))
                                          .add(new AddTempStatus(Character.CharacterTempStatus.Attack,false))
                                          .addThinkFinishedEvent(()=>
                                          {
                                              setState(State.Wait);
                                              attackTimer = 0;
                                          });
            
            //アタックスタート
            createState(State.AttackWait).add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
                                              .addSetupEvent(()=>{ targetPos = playerPosition; })
                                              .add(new Timer(40))
                                              .addSetupEvent(setAttackDirection)
                                              .add(new character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart,false))
                                              .addThinkFinishedEvent(()=>{ setState(State.Attack); }); 
            //走る
            createState(State.Run).add(new Chase(MultiAnimationHashes.Run,32)).addSetupEvent(()=>{ targetPos = playerPosition; }).addThinkEvent(updateRun).addThinkFinishedEvent(()=>{ setState(State.Wait); });
            // Patrol restarts itself through setupPatrol each time a chase leg finishes.
            createState(State.Patrol).add(new Chase(MultiAnimationHashes.Run,32)).addThinkEvent(updatePatrol).addThinkFinishedEvent(setupPatrol);
        }

        protected override void start()
        {
            base.start();
            // The room is read once here, at start, and reused by every patrol leg.
            room      = gameManager.stagegenerator.getRoom(position);
            setupPatrol();
        }
        
        void setupPatrol()
        {
            // With no room, targetPos is left unchanged but Patrol is still entered.
            if( room != null )
            {
                targetPos = room.safeArea.random(AppRandom.freeRandom);
            }
            this.setState(State.Patrol,true);
            
        }
        
        void updateRun()
        {
            //プレイヤーが遠くにいる場合
            if(!isFind)
            {
                setupPatrol();
                return;
            }
            targetPos = playerPosition;
            // Run only chases and grows attackTimer; the attack decision is made in updateWait
            // after Run finishes.
            attackTimer += deltaTime;
        }

        void updatePatrol()
        {
            if(isFind)
            {
                setState(State.Run);
                return;
            }
        }

        void updateWait()
        {
            if( !isFind ){
                setupPatrol();
                return;
            }
            attackTimer += deltaTime;
            // attackTimer must pass 120 first; then, beyond param.ChaseRange blocks the fish runs,
            // otherwise it winds up. E.g. with ChaseRange 4, a player 3 blocks away leads to
            // AttackWait.
            if( attackTimer <= 120 ) return;
            if( getPlayerDistance() >= Extentions.block(param.ChaseRange) )
            {
                setState(State.Run);
                return;
            }
            setState(State.AttackWait);    
        }
    }
}
