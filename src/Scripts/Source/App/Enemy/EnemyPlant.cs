/*
 * Runs a stationary plant enemy with a single close attack. Wait adds to attackTimer while isFind
 * is true. Once the timer reaches the AttackTiming value from the plant's parameter resource,
 * AttackWait winds up for 24 units. Attack then opens its hitbox 10 units in and returns to Wait
 * with the timer cleared.
 */
using UnityEngine;
using app.gamemodel;
using app.character;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using app.manager;


namespace app
{
	public class EnemyPlant : Enemy
	{
		private static int[] stateHashes;

		private EnemyPlantParameterResource parameter {
			get;
			set;
		}

		/////////////////////////////////////////////////////////////////////
		protected override void Awake() {
			base.Awake();

			createStateHash<Enemy.State>(ref stateHashes);

			// Wait
			createState((int)Enemy.State.Wait)
				.add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent( updateWait);
		

			// Damage
			createState((int)Enemy.State.Damage)
				.add(new PlayAnimation(AnimationHashes.Damage))
				.add(new Timer(60))
				.addThinkFinishedEvent(() => {
					setState(Enemy.State.Wait);
				});


			// Attack
			Sequence seq = new Sequence()
				.add(new Timer(10), false)
				.add(new RequestCollision(1), false);

			createState((int)Enemy.State.Attack)
				.add(new PlayAnimation(MultiAnimationHashes.AttackS))
				.add(seq)
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					setState(Enemy.State.Wait);
					// Cleared right after the state change, so each attack needs a full
					// AttackTiming of Wait.
					attackTimer = 0;
				});



			// AttackWait
			createState((int)Enemy.State.AttackWait)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.add(new PlayAnimation(MultiAnimationHashes.AttackWaitS))
				.addSetupEvent(() => {
					// targetPos is captured once, when the wind-up begins.
					targetPos = playerPosition;
				})
				.add(new Timer(24))
				.addThinkFinishedEvent (() => {
					setState(Enemy.State.Attack);
				});

		}
	


		/////////////////////////////////////////////////////////////////////
		private void updateWait() {
			if (isFind == false) {
				return;
			}

			attackTimer += deltaTime;
			// Depends on parameter, which is assigned only in Start.
			if (attackTimer >= parameter.AttackTiming) {
				setState(Enemy.State.AttackWait);
			}
		}


		/////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////
		protected override void Start() {
			base.Start();

			parameter = getParameter<EnemyPlantParameterResource>();
			pressWork.isMaxWeight = true;
		}

	}
}
