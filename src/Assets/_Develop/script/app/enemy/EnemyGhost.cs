/*
 * Drives a flying enemy that ignores terrain through Wait, Run, AttackWait, Attack and Damage. In
 * Wait it keeps facing the player and chooses between chasing and starting a 48-long windup, based
 * on ChaseRange and attackTimer. Attack fires bullet 0, which onCreateBullet turns toward the
 * player. Run uses ChaseFlyer and falls back to Wait once the player is lost or close again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using app;
using app.gamemodel.action;
using app.character.action;
using app.enemy.action;

namespace app {
	public class EnemyGhost : Enemy {
		private static int[] stateHashes;
		
		protected override void Awake() {
			base.Awake();

			isNoTerrainHit = true;

			this.createStateHash<Enemy.State>(ref stateHashes);
			
			// 待機
			createState((int)Enemy.State.Wait)
			.add(new PlayAnimation3(MultiAnimationHashes.Wait){noAutoFinish = true, updateDirection = true})
			.addThinkEvent(updateWait);

			createState((int)Enemy.State.Damage)
			 .add(new PlayAnimation3(MultiAnimationHashes.Damage))
			 .add(new Timer(60f))
			 .add(new ApplyKnockBack())
			 .addThinkFinishedEvent(() => setState(Enemy.State.Wait));
			
			// 攻撃
			createState((int)Enemy.State.Attack)
			.add(new PlayAnimation3(MultiAnimationHashes.Attack))
			.add(new CreateBullet(0, false))
			.add(new SetWeight(400f))
			.add(new AddTempStatus(Character.CharacterTempStatus.Attack))
			 .addThinkFinishedEvent(() => {
				 setState(State.Wait);
				attackTimer = 0f;
			});
			
			createState((int)Enemy.State.AttackWait)
			.add(new PlayAnimation3(MultiAnimationHashes.AttackWait))
			.addSetupEvent(() => targetPos = playerPosition)
			.add(new Timer(48))
			.add(new SetWeight(400f))
			.add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
			.addSetupEvent(setAttackDirection)
			.addThinkFinishedEvent(() => setState(Enemy.State.Attack));
			
			// 走り
			createState((int)Enemy.State.Run)
			.add(new ChaseFlyer(32f))
			.addSetupEvent(() => targetPos = playerPosition)
			.addThinkEvent(updateRun)
			.addThinkFinishedEvent(() => setState(Enemy.State.Wait));
		}

		/// <summary>
		/// Runs after the base setup so the aim set here takes the last word. The bullet's Z
		/// rotation points from the bullet toward the player.
		/// </summary>
		public override void onCreateBullet(int id, bullet.Bullet bul) {
			base.onCreateBullet(id, bul);
			
			bul.rotationZ = Vector3Extensions.radZ(playerPosition - bul.position);
		}
		
		private void updateRun() {
			
			if(!isFind) {
				setState(Enemy.State.Wait);
				return;
			}
			
			// The one-block gap from the ChaseRange test in updateWait keeps the state from
			// flipping each frame. For example, with ChaseRange 6, Run starts at 6 blocks and ends
			// at 5 or less.
			if(getPlayerDistance() <= Extentions.block(param.ChaseRange - 1f)) {
				setState(Enemy.State.Wait);
			}

			targetPos = playerPosition;
			
			attackTimer += deltaTime;
		}

		private void updateWait() {
			if(!isFind) {
				return;
			}
			
			// Turns the ghost toward the player on every Wait tick, which the updateDirection flag
			// on the wait animation uses.
			moveDirection = Vector3Extensions.radZ(playerPosition - position);
			
			attackTimer += deltaTime;
			if(getPlayerDistance() >= Extentions.block(param.ChaseRange)) {
				setState(Enemy.State.Run);
				return;
			}

			if(attackTimer >= param.AttackTiming) {
				setState(Enemy.State.AttackWait);
				return;
			}
		}
	}
}
