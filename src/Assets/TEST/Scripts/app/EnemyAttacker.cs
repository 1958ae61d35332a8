/*
 * Melee enemy built on the shared Enemy.State values. updateWait counts attackTimer. It starts Run
 * when the player is at ChaseRange blocks or more, and AttackWait once the timer reaches
 * AttackTiming. AttackWait aims at the player for 24 units, then Attack enables collision 10 units
 * in, weighted at 400 and immune to knockback, before returning to Wait with the timer cleared.
 * Both ranges come from the AttackerParameterResource loaded in Start, so the Wait and Run think
 * events rely on Start having run.
 */
using UnityEngine;

namespace app {
	//攻撃型
	public class EnemyAttacker : Enemy {

		//--------------------------------------------------
		// プロパティ

		private AttackerParameterResource parameter { get; set; }

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();

			// Registers the base Enemy.State list. Every createState index below comes from that
			// enum.
			this.createStateList<State>();

			//停止
			this.createState((int)State.Wait)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent(this.updateWait);

			//ダメージ
			this.createState((int)State.Damage)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Damage))
				.add(new app.gamemodel.action.Timer(60.0f))
				.add(new app.character.action.ApplyKnockBack())
				.addThinkFinishedEvent(() => { setState(State.Wait); });

			//攻撃
			var attack = new app.gamemodel.action.Sequence()
				.add(new app.gamemodel.action.Timer(10.0f), false)
				.add(new app.gamemodel.action.RequestCollision(1), false);

			// Attack adds the 10-unit-delay collision sequence to the animation. Wait is set
			// before the timer is cleared, and both happen in the finish event.
			this.createState((int)State.Attack)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Attack))
				.add(attack)
				.add(new app.gamemodel.action.SetWeight(400.0f))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack | Character.CharacterTempStatus.NoKnockBack))
				.addThinkFinishedEvent(() => {
					// attackTimer is cleared here, after the attack, and Damage does not clear it.
					// A hit therefore does not delay the next attack.
					setState(State.Wait);
					this.attackTimer = 0.0f;
				});

			//攻撃待ち
			this.createState((int)State.AttackWait)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.AttackWait))
				.addSetupEvent(() => { this.targetPos = this.playerPosition; })
				.add(new app.gamemodel.action.Timer(24.0f))
				.add(new app.gamemodel.action.SetWeight(400.0f))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart | Character.CharacterTempStatus.NoKnockBack))
				.addSetupEvent(this.setAttackDirection)
				.addThinkFinishedEvent(() => { setState(State.Attack); });

			//追跡中
			this.createState((int)State.Run)
				.add(new app.enemy.action.Chase(MultiAnimationHashes.Run, 32.0f))
				.addSetupEvent(() => { this.targetPos = this.playerPosition; })
				.addThinkEvent(this.updateRun)
				.addThinkFinishedEvent(() => { setState(State.Wait); });
		}

		/// <summary>追跡中の更新</summary>
		private void updateRun() {
			// When the player is lost during the chase, the enemy drops back to Wait, where
			// updateWait then returns early.
			if(!isFind) {
				setState(State.Wait);
				return;
			}

			this.targetPos = this.playerPosition;
			// Time spent chasing counts toward the attack, so AttackWait can follow right after
			// Run ends.
			this.attackTimer += this.deltaTime;
		}

		//停止中の更新
		private void updateWait() {
			// The timer counts before the distance check, so it also grows on frames that switch
			// to Run.
			if(!isFind) { return; }

			//攻撃タイマーを進める
			this.attackTimer += this.deltaTime;

			//プレイヤーが離れたら追う
			if(this.getPlayerDistance() >= Extentions.block(this.parameter.ChaseRange)) {
				setState(State.Run);
				return;
			}

			//攻撃へ移行
			if(this.attackTimer >= this.parameter.AttackTiming) {
				setState(State.AttackWait);
			}
		}

		/// <summary>開始</summary>
		protected override void Start() {
			base.Start();
			// Loads the parameters that updateWait reads (ChaseRange and AttackTiming). They stay
			// unset until Start.
			this.parameter = this.getParameter<AttackerParameterResource>();
		}
	}
}
