/*
 * Runs a hopping enemy that closes in on the player and lunges. Wait adds to attackTimer while
 * isFind is true. At five blocks or more it switches to Run, which chases with jumps and retargets
 * the player on each think. Nearer, once attackTimer reaches 60, AttackWait winds up for 24 units
 * before Attack lunges two blocks and hits. Attack and Run both return to Wait.
 */
using UnityEngine;
using app.character;
using app.character.action;
using app.gamemodel;
using app.gamemodel.action;
using app.enemy.action;

namespace app {

	public class EnemyNomi : Enemy {
		private static int[] stateHashes;

		/////////////////////////////////////////////////////////////////////
		protected override void Awake() {
			base.Awake();

			createStateHash<Enemy.State>(ref stateHashes);

			// Wait
			createState((int)Enemy.State.Wait)
				.add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent ( updateWait);

			// Damage
			createState((int)Enemy.State.Damage)
				.add(new PlayAnimation3(MultiAnimationHashes.Damage))
				.add(new Timer(60))
				.add(new ApplyKnockBack())
				.addThinkFinishedEvent(() => {
					setState(Enemy.State.Wait);
				});


			// Attack
			Sequence seq = new Sequence()
				.add(new Timer(6), false)
				.add(new RequestCollision(1), false);

			createState((int)Enemy.State.Attack)
				.add(new PlayAnimation3(MultiAnimationHashes.Attack))
				.add(seq)
				.add(new MoveStraight(Extentions.block(2f), 20))
				.add(new SetWeight(-1))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					setState(Enemy.State.Wait);
					attackTimer = 0;
				});



			// AttackWait
			createState((int)Enemy.State.AttackWait)
				.add(new PlayAnimation3(MultiAnimationHashes.JumpWait))
				.addSetupEvent(() => {
					// targetPos is captured only at setup and is not refreshed during the 24-unit
					// wind-up.
					targetPos = playerPosition;
				})
				.add(new Timer(24))
				.addSetupEvent(setAttackDirection)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent (() => {
					setState(Enemy.State.Attack);
				});
		

			// Run
			createState((int)Enemy.State.Run)
				.add(new ChaseJump(MultiAnimationHashes.JumpWait, MultiAnimationHashes.Attack, 32))
				.addSetupEvent(() => {
					targetPos = playerPosition;
				})
				.addThinkEvent( updateRun)
				.addThinkFinishedEvent(() => {
					setState(Enemy.State.Wait);
				});
		}


		private void updateRun() {
			if (isFind == false) {
				setState(Enemy.State.Wait);
				return;
			}

			targetPos = playerPosition;
			// attackTimer keeps counting while running and is not reset on entering Wait, so after
			// a long chase the attack can start on the first Wait think in range.
			attackTimer += deltaTime;
		}


		private void updateWait() {
			if (isFind == false) {
				return;
			}

			attackTimer += deltaTime;
			if (getPlayerDistance() >= Extentions.block(5f)) {
				setState(Enemy.State.Run);
				return;
			}

			if (attackTimer >= 60) {
				setState(Enemy.State.AttackWait);
			}
		}

		/// <summary>
		/// Empty override, so this enemy requests no footstep.
		/// </summary>
		public override void requestFootStep()
		{
		}

		/////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////
	}
}
