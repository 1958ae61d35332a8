/*
 * Drives a ground enemy through Wait, Run, AttackWait, Attack and Damage states. While the player
 * is found, updateWait chases when the player is at or beyond ChaseRange. Otherwise it starts the
 * attack windup once attackTimer reaches AttackTiming. AttackWait locks the target and direction,
 * waits 24 and then attacks. Attack resets attackTimer on finish, so the next attack waits a full
 * AttackTiming.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using app;
using app.enemy.action;
using app.gamemodel.action;
using app.character.action;
using Chase = app.enemy.action.Chase;

namespace app {
	public class EnemyFrog : Enemy {
		private static int[] stateHashes;
		
		protected override void Awake() {
			base.Awake();
			
			this.createStateHash<Enemy.State>(ref stateHashes);
			
			// 待機
			createState((int)Enemy.State.Wait)
			.add(new PlayAnimation3(MultiAnimationHashes.Wait){noAutoFinish = true})
			.addThinkEvent(updateWait);
			
			createState((int)Enemy.State.Damage)
			 .add(new PlayAnimation3(MultiAnimationHashes.Damage))
			 .add(new Timer(60f))
			 .add(new ApplyKnockBack())
			 .addThinkFinishedEvent(() => setState(Enemy.State.Wait));
			
			// The attack enables collision 1, plays effect 0 and SE 0, and calls Warcry with a
			// 10-block value.
			createState((int)Enemy.State.Attack)
			.add(new PlayAnimation(AnimationHashes.AttackA))
			.add(new SetWeight(400f))
			.add(new RequestCollision(1))
			.add(new RequestEffect(0, false))
			.add(new RequestSE(0, 0))
			.add(new AddTempStatus(Character.CharacterTempStatus.Attack))
			.add(new Warcry(Extentions.block(10f)))
			
			 .addThinkFinishedEvent(() => {
				 setState(State.Wait);
				attackTimer = 0f;
			});
			
			createState((int)Enemy.State.AttackWait)
			.add(new PlayAnimation(AnimationHashes.AttackAStart))
			.addSetupEvent(() => targetPos = playerPosition)
			.add(new Timer(24))
			.add(new SetWeight(400f))
			.add(new AddTempStatus(Character.CharacterTempStatus.AttackStart))
			.addSetupEvent(setAttackDirection)
			.addThinkFinishedEvent(() => setState(Enemy.State.Attack));
			
			// 走り
			createState((int)Enemy.State.Run)
			.add(new Chase(MultiAnimationHashes.Run, Extentions.block(param.ChaseRange - 0.5f)))
			.addSetupEvent(() => targetPos = playerPosition)
			.addThinkEvent(updateRun)
			.addThinkFinishedEvent(() => setState(Enemy.State.Wait));
		}

		/// <summary>
		/// Losing the player drops back to Wait. Otherwise the target follows the player and
		/// attackTimer keeps counting, so a frog that has chased for long enough can attack as soon
		/// as it arrives.
		/// </summary>
		private void updateRun() {
			
			if(!isFind) {
				setState(Enemy.State.Wait);
				return;
			}

			targetPos = playerPosition;
			
			attackTimer += deltaTime;
			}

		private void updateWait() {
			if(!isFind) {
				return;
			}
			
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
