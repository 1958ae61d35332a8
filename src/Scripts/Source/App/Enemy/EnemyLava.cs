/*
 * Runs a lava enemy that stays hidden until the player comes near, then surfaces and shoots on a
 * timer. Awake builds one action list per ECState, and start enters HideLoop. HideLoop waits,
 * immune to damage, until the player is within three blocks. Appear then leads to Wait, whose
 * timer starts AttackStart and then Attack, which fires a bullet toward the player. finishAttack
 * then either hides again or returns to Wait.
 */
using UnityEngine;
using app.gamemodel;
using app.gamemodel.action;
using app.character;
using app.character.action;
using app.manager;
using app.enemy;
using app.enemy.action;

namespace app {
	public class EnemyLava : Enemy {

		public enum ECState {
			Wait,
			Damage,
			AttackStart,
			Attack,
			Appear,
			Hide,
			HideLoop,
		}

		/// <summary>
		/// Hash of the HideLoop clip, computed once and shared by all instances; the HideLoop state
		/// plays it with noAutoFinish, so that state never ends on its own.
		/// </summary>
		private static int HideLoop = Animator.StringToHash("HideLoop");


		protected override void Awake() {
			base.Awake();
			cogOffset = 8;

			createStateList<EnemyLava.ECState>();

			// Wait
			createState((int)EnemyLava.ECState.Wait)
				.addSetupEvent(() => {
					// Reset on every entry, so each return to Wait, including after Damage,
					// restarts the full delay before the next attack.
					attackTimer = 0;
				})
				.add(new PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
				.add(new SetWeight(-1))
				.addThinkEvent( updateWait );
		

			createState((int)EnemyLava.ECState.Damage)
				.add(new PlayAnimation3(MultiAnimationHashes.Wait))
				.add(new Timer(60))
				.addThinkFinishedEvent( () => {
					setState(EnemyLava.ECState.Wait);
				});


			// AttackStart
			createState((int)ECState.AttackStart)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.add(new Timer(40))
				.addThinkFinishedEvent( () => {
					setState(EnemyLava.ECState.Attack);
				});

			// Attack
			createState((int)EnemyLava.ECState.Attack)
				.addSetupEvent( () => {
					moveDirection = getPlayerDirection();
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.add(new Timer(120))
				.add(new CreateBullet(0, true))
				.addThinkFinishedEvent( finishAttack);


			// Appear
			createState((int)EnemyLava.ECState.Appear)
				.add(new PlayAnimation3(MultiAnimationHashes.Appear))
				.addThinkFinishedEvent(() => {
					setState(EnemyLava.ECState.Wait);
				});

			// Hide
			createState((int)EnemyLava.ECState.Hide)
				.add(new PlayAnimation3(MultiAnimationHashes.Hide))
				.addThinkFinishedEvent(() => {
					setState(EnemyLava.ECState.HideLoop);
				});


			// HideLoop
			createState((int)EnemyLava.ECState.HideLoop)
				.add(new SetWeight(-1))
				.add(new AddTempStatus(CharacterTempStatus.NoDamage))
				.add(new PlayAnimation(HideLoop) { noAutoFinish = true })
				.addThinkEvent( updateHide );
		}


		private void finishAttack() {
			// Three blocks is the same line updateHide uses: a player 3 blocks or more away sends
			// the enemy into Hide, and a closer one keeps it up in Wait.
			if (getPlayerDistance() >= Extentions.block(3f)) {
				setState(EnemyLava.ECState.Hide);
			} else {
				setState(EnemyLava.ECState.Wait);
			}
		}


		private void updateWait() {
			if (isFind == false) {
				return;
			}

			// 一定時間ごとに攻撃
			attackTimer += deltaTime;
			// The test is strictly greater, so the timer must pass 60, not just reach it.
			if (attackTimer > 60) {
				setState(EnemyLava.ECState.AttackStart);
			}
		}


		private void updateHide() {
			if (getPlayerDistance() < Extentions.block(3f)) {
				setState(EnemyLava.ECState.Appear);
			}
		}


		protected override void start() {
			base.start();

			setState(EnemyLava.ECState.HideLoop);
		}

	}

}
