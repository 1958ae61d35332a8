/*
 * Lobbing enemy. While the player is found, updateWait may escape when the player is within
 * EscapeRange and 180 units have passed since the last escape. It chases when the player is at
 * AttackRange or beyond, and otherwise starts AttackWait once attackTimer reaches AttackTiming.
 * AttackWait calls setupBullet to fix targetPos, clamped to maxDistance blocks, and holds 48
 * units. Attack creates bullet 0 after 10 units, and onCreateBullet points it at targetPos. Update
 * counts noEscapeTimer every frame, and the escape paths reset it.
 */
using UnityEngine;

namespace app {
	//ボマー
	public class EnemyBommer : Enemy {

		//--------------------------------------------------
		// 定数

		private static int[] stateHashes = default;

		//--------------------------------------------------
		// プロパティ

		/// <summary>最大距離</summary>
		protected float maxDistance { get; set; } = 4.0f;

		/// <summary>逃げが有効にされていない時間</summary>
		private float noEscapeTimer { get; set; }

		/// <summary>
		/// Loaded in Start. updateWait, updateRun and updateEscape all read their ranges from it.
		/// </summary>
		private BommerParameterResource parameter { get; set; }

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();
			// The hash array is static and passed by ref, so all EnemyBommer instances share one
			// copy.
			this.createStateHash<State>(ref stateHashes);

			//停止
			this.createState((int)State.Wait)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent(this.updateWait);

			//ダメージ
			this.createState((int)State.Damage)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Damage))
				.add(new app.gamemodel.action.Timer(120.0f))
				.add(new app.character.action.ApplyKnockBack())
				.addThinkFinishedEvent(() => { setState(State.Wait); });

			// The bullet is created 10 units into Attack. Its direction and target are set
			// afterwards in onCreateBullet.
			app.gamemodel.action.Sequence bullet = new app.gamemodel.action.Sequence()
				.add(new app.gamemodel.action.Timer(10.0f), false)
				.add(new app.gamemodel.action.CreateBullet(0), false);

			//攻撃
			this.createState((int)State.Attack)
				.add(new app.gamemodel.action.PlayAnimation(MultiAnimationHashes.AttackS))
				.add(bullet)
				.add(new app.gamemodel.action.RequestCommonSE(3, 13))
				.addSetupEvent(this.setAttackDirection)
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
						this.setState(State.Wait);
						// The attack timer is cleared after each attack, so the next attack waits
						// a full AttackTiming.
						this.attackTimer = 0.0f;
					});

			//攻撃待ち
			this.createState((int)State.AttackWait)
				.add(new app.gamemodel.action.PlayAnimation(MultiAnimationHashes.AttackWaitS))
				.addSetupEvent(this.setupBullet)
				.add(new app.gamemodel.action.Timer(48.0f))
				.addSetupEvent(this.setAttackDirection)
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => { this.setState(State.Attack); });

			//追跡中
			this.createState((int)State.Run)
				.add(new app.enemy.action.Chase(MultiAnimationHashes.Run, 32.0f))
				.addSetupEvent(() => { this.targetPos = this.playerPosition; })
				.addThinkEvent(this.updateRun)
				.addThinkFinishedEvent(() => { this.setState(State.Wait); });

			//逃げ
			this.createState((int)State.Escape)
				.add(new app.enemy.action.Chase(MultiAnimationHashes.Run, 32.0f))
				.addThinkEvent(this.updateEscape)
				.addThinkFinishedEvent(() => {
					this.setState(State.Wait);
					// noEscapeTimer is cleared when the escape state finishes, as well as in
					// updateEscape, so the 180-unit cooldown restarts either way.
					this.noEscapeTimer = 0.0f;
				});
		}

		/// <summary>弾丸の設定</summary>
		private void setupBullet() {
			// Squared lengths are compared so no square root is needed. With maxDistance 4 and the
			// player 6 blocks away, targetPos becomes the point 4 blocks along the line to the
			// player.
			float sqDistance = Extentions.block(this.maxDistance).sq();
			Vector3 toPlayer = this.playerPosition - this.position;
			if(toPlayer.sqrMagnitude > sqDistance) {
				this.targetPos = this.position + toPlayer.normalized * Extentions.block(this.maxDistance);
			} else {
				this.targetPos = this.playerPosition;
			}
		}

		/// <summary>開始</summary>
		protected override void Start() {
			base.Start();
			// Reads the parameter asset. Until Start has run, the think events have no ranges to
			// read.
			this.parameter = this.getParameter<BommerParameterResource>();
		}

		/// <summary>開始</summary>
		protected override void start() {
			base.start();
			// Every instance begins in Wait.
			setState(State.Wait);
		}

		/// <summary>弾生成後</summary>
		public override void onCreateBullet(int id, app.bullet.Bullet bul) {
			// The bullet copies the target fixed by setupBullet when AttackWait began, so it
			// ignores any player movement after that.
			bul.targetPos = this.targetPos;
			// The direction is measured from position, not cog, to the stored target.
			bul.moveDirection = (this.targetPos - this.position).atan2();
		}

		/// <summary>毎フレームの更新</summary>
		protected override void Update() {
			base.Update();
			// Counts in every state, so the escape cooldown also runs down during attacks and
			// chases.
			this.noEscapeTimer += this.deltaTime;
		}

		/// <summary>停止中の更新</summary>
		private void updateWait() {
			//攻撃タイマーを進める
			this.attackTimer += this.deltaTime;

			// The attack timer advances even while the player is not found.
			if(!this.isFind) { return; }

			//逃げる
			if(this.getPlayerDistance() <= Extentions.block(this.parameter.EscapeRange)) {
				// setEscape(5) is tried only after the 180-unit cooldown. If it returns false, the
				// chase and attack checks below run as usual.
				if(this.noEscapeTimer >= 180.0f && this.setEscape(5)) {
					return;
				}
			}

			//範囲外なら追う
			if(this.getPlayerDistance() >= Extentions.block(this.parameter.AttackRange)) {
				// targetPos is set to the player before Run starts, because the Run state's setup
				// also relies on it.
				this.targetPos = this.playerPosition;
				this.setState(State.Run);
				return;
			}

			//タイマーがきたら攻撃
			if(this.attackTimer >= this.parameter.AttackTiming) {
				this.setState(State.AttackWait);
			}
		}

		/// <summary>逃走中の更新</summary>
		private void updateEscape() {
			// The escape ends once the player is at EscapeFinishRange blocks or more. The cooldown
			// then restarts.
			if(this.getPlayerDistance() >= Extentions.block(this.parameter.EscapeFinishRange)) {//逃げ終了範囲に達したら終了
				this.noEscapeTimer = 0.0f;
				this.setState(State.Wait);
			}
		}

		/// <summary>追跡中の更新</summary>
		private void updateRun() {
			//範囲内に入ったら終る
			if(this.getPlayerDistance() <= Extentions.block(this.parameter.AttackRange)) {
				// The chase ends once the player is within AttackRange, and Wait takes over the
				// attack timing.
				this.setState(State.Wait);
			}
		}
	}
}
