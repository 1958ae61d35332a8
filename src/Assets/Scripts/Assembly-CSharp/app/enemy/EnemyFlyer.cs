/*
 * Runs a flying enemy that ignores terrain, circles while waiting and uses a flying chase to close
 * in, attack and return to Wait. The same class also serves as a pet: updateWait's pet branches
 * only run, never attack. Outside Farm mode Start builds Wait and Run again with an Endless wait
 * and a ground Chase within PetChaseRange, and turns terrain hits back on. State hashes are kept
 * in one static array.
 */
using UnityEngine;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyFlyer : Enemy
    {
        /// <summary>
        /// Static and passed by ref, so every EnemyFlyer shares the one array createStateHash works
        /// on.
        /// </summary>
        static int[] stateHashes;
        protected override void Awake()
        {
            base.Awake();
            // Flying movement skips terrain collision by default; Start turns it back on for pets
            // outside Farm.
            isNoTerrainHit = true;
            createStateHash<State>(ref stateHashes);
           
            // Wait circles with MoveCirculer and sets weight -1 while updateWait decides what to
            // do.
            createState(State.Wait).add(new MoveCirculer( MultiAnimationHashes.Run,64)).add( new SetWeight(-1) ).addThinkEvent(updateWait);
            
            createState(State.Damage).add(new PlayAnimation3(MultiAnimationHashes.Damage))
                                     .add(new Timer(120))
                                     .add(new ApplyKnockBack())
                                     .addThinkFinishedEvent(()=>{ setState(State.Wait); });
            
            createState(State.Attack).add(new PlayAnimation3(MultiAnimationHashes.Attack))
                                          .add(new RequestCollision(1))
                                          .add(new AddTempStatus(Character.CharacterTempStatus.Attack,false))
                                          .addThinkFinishedEvent(()=>
                                          {
                                              setState(State.Wait);
                                              attackTimer = 0;
                                          });
            
            // Unlike the ground enemies, the wind-up and the chase target getTargetPosition rather
            // than playerPosition.
            createState(State.AttackWait).add(new PlayAnimation3(MultiAnimationHashes.AttackWait))
                                              .addSetupEvent(()=>{ targetPos = getTargetPosition(); })
                                              .add(new Timer(40))
                                              .addSetupEvent(setAttackDirection)
                                              .add(new AddTempStatus(Character.CharacterTempStatus.AttackStart,false))
                                              .addThinkFinishedEvent(()=>
                                              {
                                                  setState(State.Attack);
                                              });
            createState(State.Run)
                .add(new ChaseFlyer(32))
                .addSetupEvent(() => { targetPos = getTargetPosition(); })
                .addThinkEvent(updateRun)
                .addThinkFinishedEvent(()=>{ setState(State.Wait); });
        }

        /// <summary>
        /// Used only by the pet Run built in Start; besides returning to Wait it calls
        /// onTraceFinished.
        /// </summary>
        void finishRun()
        {
            setState(State.Wait);
            onTraceFinished();
        }
        
        void updateRun()
        {
            if(!isFind)
            {
                setState(State.Wait);
                return;
            }
            targetPos = getTargetPosition();
            attackTimer += deltaTime;
        }

        void updateWait()
        {
            if( !isFind )return;
            // Pets never count attackTimer or enter AttackWait.
            if(isPet)
            {
                if( app.manager.GameManager.Instance.Mode == app.manager.GameManager.GameMode.Farm )
                {
                    // In Farm mode a pet follows once the player is 8 blocks or more away.
                    if( getPlayerDistance() >= Extentions.block(8) )
                    {
                        setState(State.Run);
                        return;
                    }
                }
                else if( checkPetRun() )
                {
                    // Outside Farm, when checkPetRun allows, patrolPosition is set to a safe
                    // position before running.
                    patrolPosition = getSafePosition();
                    setState(State.Run);
                    return;
                }
            }
            else
            {
                attackTimer += deltaTime;
                // Non-pets wait until attackTimer exceeds 120, then run if 2 or more blocks away
                // and otherwise wind up; Attack's finish resets the timer.
                if( attackTimer <= 120 ) return;
                if( getPlayerDistance() >= Extentions.block(2) )
                {
                    setState(State.Run);
                    return;
                }
                setState(State.AttackWait);
            }
        }

        protected override void Start()
        {
            base.Start();
            // Start runs after Awake, so these createState calls come after the flying Wait and
            // Run were built.
            if(isPet && app.manager.GameManager.Instance.Mode != app.manager.GameManager.GameMode.Farm )
            {
                createState(State.Wait).add(new Endless()).addThinkEvent(updateWait);
                createState(State.Run)
                    .add(new Chase(MultiAnimationHashes.Run,Extentions.block(PetChaseRange)))
                    .addSetupEvent(() => { targetPos = getTargetPosition(); })
                    .addThinkEvent(updateRun)
                    .addThinkFinishedEvent(finishRun);
                isNoTerrainHit = false;
            }
        }
    }
}
