/*
 * Dash-attack enemy with its own ESState list. While the player is found, updateWait chases once
 * the player is at param.ChaseRange blocks or more, and starts AttackWait when attackTimer reaches
 * param.AttackTiming. AttackWait faces the player for 10 units. Attack calls setHoming(π/2) and
 * dashes PetChaseRange blocks in 14 units. AttackEnd requests collision and holds 8 units, then
 * Wait with the timer cleared. Dodge steps 1 block away from the player, then checkDouge picks
 * AttackWait or Wait. Damage finishes through resetState.
 */
using UnityEngine;

namespace app {
	//サブ兵器(回避特性無し)
	public class EnemyAttackerSub : Enemy {

		//--------------------------------------------------
		// 定数

		protected enum ESState {
			/// <summary>
			/// Protected so that subclasses such as EnemyAttackerSubR can build states for these
			/// same indices.
			/// </summary>
			Wait,
			Damage,
			Attack,
			AttackWait,
			AttackEnd,
			Run,
			Dodge
		}

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();

			this.createStateList<ESState>();

			//停止
			this.createState((int)ESState.Wait)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent(this.updateWait);

			//ダメージ
			this.createState((int)ESState.Damage)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Damage))
				.add(new app.gamemodel.action.Timer(60.0f))
				.add(new app.character.action.ApplyKnockBack())
				.addThinkFinishedEvent(this.resetState);

			//緊急回避
			var douge = this.createState((int)ESState.Dodge)
				.addSetupEvent(() => { this.moveDirection = getPlayerDirection(); })
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Dodge) { noWaitFinish = true })
				.add(new app.gamemodel.action.SetWeight(-1.0f));

			// moveDirection was set toward the player on setup, and dirOffset π turns the move
			// around, so the dodge backs 1 block away over 10 units.
			douge.add(new app.gamemodel.action.MoveStraight(Extentions.block(1.0f), 10.0f) { dirOffset = Mathf.PI })
				.addThinkFinishedEvent(this.checkDouge);

			//攻撃
			this.createState((int)ESState.Attack)
				.addSetupEvent(() => { this.setHoming(Mathf.PI / 2.0f); })
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Attack))
				.add(new app.gamemodel.action.SetWeight(400.0f))
				.add(new app.gamemodel.action.MoveStraight(Extentions.block(PetChaseRange), 14.0f))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => { setState(ESState.AttackEnd); });

			// Collision is requested in AttackEnd, after the dash. The timer is cleared only when
			// this state finishes.
			this.createState((int)ESState.AttackEnd)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.AttackEnd))
				.add(new app.gamemodel.action.RequestCollision(1))
				.add(new app.gamemodel.action.Timer(8.0f))
				.addThinkFinishedEvent(() => {
					setState(ESState.Wait);
					this.attackTimer = 0.0f;
				});

			//攻撃待ち
			this.createState((int)ESState.AttackWait)
				.addSetupEvent(() => {
					this.targetPos = this.playerPosition;
					// Sets the facing toward the player on entry, so the later Attack dash starts
					// in the player's direction.
					this.moveDirection = this.getPlayerDirection();
				})
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.AttackStart))
				.add(new app.gamemodel.action.Timer(10.0f))
				.add(new app.gamemodel.action.SetWeight(400.0f))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.addSetupEvent(this.setAttackDirection)
				.addThinkFinishedEvent(() => { setState(ESState.Attack); });

			//追跡中
			this.createState((int)ESState.Run)
				.add(new app.enemy.action.Chase(MultiAnimationHashes.Run, Extentions.block(this.param.ChaseRange - 0.5f)))
				.addSetupEvent(() => { this.targetPos = this.playerPosition; })
				.addThinkEvent(this.updateRun)
				.addThinkFinishedEvent(() => { setState(ESState.Wait); });
		}

		/// <summary>避けた時の確認</summary>
		private void checkDouge() {
			//正面に居たら攻撃へ
			const float Angle = 90.0f * Mathf.Deg2Rad;
			// Attacks only when the player is within 3 blocks and within ±90° of the facing. For
			// example, with facing 0° and the player at 100°, the normalized difference is 100°,
			// so the enemy returns to Wait.
			if(this.getPlayerDistance() <= Extentions.block(3.0f) && (this.getPlayerDirection() - this.moveDirection).normalizeRad().abs() <= Angle) {
				this.setState(ESState.AttackWait);
			}else {
				this.setState(ESState.Wait);
			}
		}

		/// <summary>追跡中の更新</summary>
		private void updateRun() {
			if(!isFind) {
				this.setState(ESState.Wait);
				return;
			}

			this.targetPos = this.playerPosition;
			// The chase also counts toward the next attack.
			this.attackTimer += this.deltaTime;
		}

		//停止中の更新
		private void updateWait() {
			// While the player is not found, the timer does not advance.
			if(!isFind) { return; }

			//攻撃タイマーを進める
			this.attackTimer += this.deltaTime;

			//プレイヤーが離れたら追う
			if(this.getPlayerDistance() >= Extentions.block(this.param.ChaseRange)) {
				// Run's Chase stops at ChaseRange − 0.5 blocks. With ChaseRange 4, it stops at
				// 3.5, which is under the 4-block trigger, so Wait does not flip straight back to
				// Run.
				this.setState(ESState.Run);
				return;
			}

			//攻撃へ移行
			if(this.attackTimer >= this.param.AttackTiming) {
				// AttackWait is requested every frame the timer stays at or over AttackTiming and
				// the player is in range.
				this.setState(ESState.AttackWait);
			}
		}
	}
}
