/*
 * Runs a ground enemy's state machine: it patrols random points in its room, chases the player
 * once found, winds up and strikes at close range, and is knocked back when damaged. Each state is
 * a chain of actions whose setup, think and finished events pick the next state, so every
 * transition is set in Awake or in the small update methods. attackTimer grows while running and
 * is reset to 0 after every attack.
 */
namespace app
{
    public class EnemyDrake : Enemy
    {
        /// <summary>
        /// The room is looked up on the first patrol setup that finds one and reused afterwards.
        /// </summary>
        private StageGenerator.Room room { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            createStateList<State>();
            // Wait is the patrol loop: setupPatrol picks a target, Chase walks there, updatePatrol
            // switches to Run on sight, and finishing sets Wait again with true so setup picks a
            // new target.
            createState(State.Wait).addSetupEvent(setupPatrol).add(new app.enemy.action.Chase(MultiAnimationHashes.Run,32)).addThinkEvent(updatePatrol).addThinkFinishedEvent(()=>{ this.setState(State.Wait,true); });
            createState(State.Damage).add(new gamemodel.action.PlayAnimation3(MultiAnimationHashes.Damage))
                                     .add(new gamemodel.action.Timer(120))
                                     .add(new app.character.action.ApplyKnockBack())
                                     .addThinkFinishedEvent(()=>{ setState(State.Wait); });
            // Attack: aim the effect, play the sound and animation, keep collision 1 on for the
            // whole swing, show the effect, hold 60, then return to Wait with the timer cleared.
            createState(State.Attack).addSetupEvent(attackSetup)
                                          .add(new gamemodel.action.RequestCommonSE(3,0))
                                          .add(new gamemodel.action.PlayAnimation3(MultiAnimationHashes.Attack))
                                          .add(new gamemodel.action.RequestCollision(1){always = true})
                                          .add(new gamemodel.action.RequestEffect(0))
                                          .add(new gamemodel.action.Timer(60))
                                          .add(new gamemodel.action.SetWeight(-1))
                                          .add(new character.action.AddTempStatus(Character.CharacterTempStatus.Attack,false))
                                          .addThinkFinishedEvent(()=>
                                          {
                                              setState(State.Wait);
                                              attackTimer = 0;
                                          });
            // The wind-up locks targetPos to the player on entry, waits 60, sets the attack
            // direction and moves to Attack.
            createState(State.AttackWait).add(new gamemodel.action.PlayAnimation3(MultiAnimationHashes.AttackStart))
                                              .addSetupEvent(()=>{ targetPos = playerPosition; })
                                              .add(new gamemodel.action.Timer(60))
                                              .addSetupEvent(setAttackDirection)
                                              .add(new character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart,false))
                                              .addThinkFinishedEvent(()=>
                                              {
                                                  setState(State.Attack);
                                              }); 
            createState(State.Run).add(new app.enemy.action.Chase(MultiAnimationHashes.Run,32))
                                  .addSetupEvent(()=>{ targetPos = playerPosition; })
                                  .addThinkEvent(updateRun)
                                  .addThinkFinishedEvent(()=>{ setState(State.Wait); });

        }

        void attackSetup()
        {
            setupDirection();

            // ParticleObject[0] is turned to face moveDirection and placed 48 units out along it,
            // raised by cogOffset; e.g. direction 0 gives local position (48, cogOffset).
            var trs = ParticleObject[0].transform;
            trs.rotation = UnityEngine.Quaternion.Euler(0,0,moveDirection.deg());
            trs.localPosition = new UnityEngine.Vector3( 48 * moveDirection.cos() , 48 * moveDirection.sin() + cogOffset , 0);
        }
        
        void updatePatrol()
        {
            if( isFind )
            {
                setState(State.Run);
                return;
            }
        }
        
        void setupPatrol()
        {
            if( room == null )
            {
                // Null-conditional lookups leave room null when there is no manager or stage
                // generator, and the fallback below keeps the target at the drake's own position.
                room = gameManager?.stagegenerator?.getRoom(position);
            }

            if( room != null )
            {
                // Targets a random point in the room's safe area.
                targetPos = room.safeArea.random(AppRandom.freeRandom);
                return;
            }
            targetPos = transform.position;
        }

        void updateRun()
        {
            if(!isFind)
            {
                setState(State.Wait);
                return;
            }
            targetPos = playerPosition;
            attackTimer += deltaTime;
            // Within 2 blocks of the player the chase ends in a wind-up; losing sight drops back
            // to Wait above.
            if( getPlayerDistance() <= Extentions.block(2) )
            {
                setState(State.AttackWait);    
            }
        }

        void updateWait()
        {
            if( !isFind )return;
            attackTimer += deltaTime;
            if( attackTimer <= 120 ) return;
            if( getPlayerDistance() >= Extentions.block(2) )
            {
                setState(State.Run);
                return;
            }
            setState(State.AttackWait);    
        }
    }
}
