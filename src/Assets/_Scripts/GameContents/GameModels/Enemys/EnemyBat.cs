/*
 * Drives a bat enemy through a state machine built in Awake. It patrols toward random points in
 * its room's safe area. Once the player is found, it moves between Wait, where attackTimer builds
 * up, Run, which chases the player, and an AttackWait wind-up that leads into a two-block dash in
 * Attack. Losing the player from Wait or Run sends it back to patrol, and Damage returns to Wait
 * after its knockback.
 */
using UnityEngine;
using app.enemy.action;
using app.gamemodel.action;
using app.character.action;
using app.manager;
using Chase = app.enemy.action.Chase;

namespace app
{
	public class EnemyBat : Enemy {
		/// <summary>
		/// Static, so one array is shared by every bat instance.
		/// </summary>
		static int[] stateHashes;

		protected override void Awake() {
			base.Awake();
			createStateHash<State>(ref stateHashes, -1);
			createState(State.Wait)
				.add(new PlayAnimation3(MultiAnimationHashes.Run) { noAutoFinish = true })
				.addThinkEvent(updateWait);
			
			createState(State.Damage)
				.add(new PlayAnimation3(MultiAnimationHashes.Damage))
				.add(new Timer(120))
				.add(new ApplyKnockBack())
				.addThinkFinishedEvent(() =>
				{
					setState(State.Wait);
				});

			createState(State.Attack)
				.add(new PlayAnimation3(MultiAnimationHashes.Attack))
				.add(new RequestCollision(1) { always = true })
				.add(new MoveStraight(2.block(), 30))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() =>
				{
                    setState(State.Wait);
                    // The reset means the next attack needs another 120 units of accumulated Wait
                    // or Run time.
                    attackTimer = 0;
				});

			createState(State.AttackWait)
				.add(new PlayAnimation3(MultiAnimationHashes.AttackStart))
				.addSetupEvent(()=> {
					targetPos = playerPosition;
				})
				.add(new Timer(40))
				.addSetupEvent(setAttackDirection)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(State.Attack);
				});

			createState(State.Run)
				.add(new Chase(MultiAnimationHashes.Run, param.ChaseRange.block()))
				.addSetupEvent(()=> {
					targetPos = playerPosition;
				})
				.addThinkEvent(updateRun)
				.addThinkFinishedEvent(() => {
					setState(State.Wait);
				});
				
			createState(State.Patrol)
				.add(new Chase(MultiAnimationHashes.Run, 32))
				.addThinkEvent(updatePatrol)
				.addThinkFinishedEvent(setupPatrol);
		}

		protected override void start()
		{
			base.start();
			room = gameManager.stagegenerator.getRoom(position);
			setupPatrol();
		}

		void setupPatrol()
		{
			if (room != null)
			{
				targetPos = room.safeArea.random(AppRandom.freeRandom);
			}
			setState(State.Patrol, true);
		}

		void updateRun()
		{
			if (!isFind)
			{
				setupPatrol();
				return;
			}
			targetPos = playerPosition;
			attackTimer += deltaTime;
		}

		void updatePatrol()
		{
			if (isFind)
			{
				setState(State.Run);
				return;
			}
		}

		void updateWait()
		{
			if (!isFind)
			{
				setupPatrol();
				return;
			}
			attackTimer += deltaTime;
			// updateRun also adds to attackTimer, so a bat coming back from Run with the timer
			// already above 120 decides at once on entering Wait.
			if (attackTimer > 120)
			{
				if (getPlayerDistance() >= (param.ChaseRange + 0.5f).block())
				{
					setState(State.Run);
				}
				else
				{
					setState(State.AttackWait);
				}
			}
		}

		int roomIndex
		{
			get;
			set;
		}

		StageGenerator.Room room
		{
			get;
			set;
		}
	}
}
