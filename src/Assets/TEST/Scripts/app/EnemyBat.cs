/*
 * EnemyBatR keeps EnemyBat's setup and rebuilds Attack and AttackWait. AttackWait has a 0-length
 * timer, so it passes straight into Attack. Attack waits 80 units, then spawns one beam from a
 * pool created in Start. The beam is erased by releaseBeam: before each new spawn, from the Attack
 * state's finalizer, and in onDie. At most one beam is held at a time.
 */
using UnityEngine;

namespace app {
	//ゴマバット
	public class EnemyBatR : EnemyBat {

		//--------------------------------------------------
		// プロパティ

		private app.ObjectPool beamPool { get; set; }	//ビームプール
		/// <summary>
		/// The beam currently held; releaseBeam erases it and clears it to null.
		/// </summary>
		private app.bullet.BulletBeam beam { get; set; }		//ビーム

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();

			//攻撃
			this.createState((int)State.Attack)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Attack))
				.wait(80.0f)
				.add(this.createBullet)
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
						// Returns to Wait and clears the attack timer. The finalizer registered
						// below then erases the beam.
						this.setState(State.Wait);
						this.attackTimer = 0.0f;
					})
				.addFinalizer(this.releaseBeam);

			//攻撃待ち
			this.createState((int)State.AttackWait)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.Attack))
				.addSetupEvent(this.setupTargetDirection)
				.add(new app.gamemodel.action.Timer(0.0f))
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => { setState(State.Attack); });
		}

		/// <summary>弾を生成する</summary>
		private void createBullet() {
			// Any earlier beam is released first, so the field never loses track of a live one.
			this.releaseBeam();

			// The beam is requested under this enemy's transform rather than under
			// GameManager.temp.
			this.beam = this.beamPool.request<bullet.BulletBeam>(this.transform);
			this.beam.owner = this;
			this.beam.level = this.level;
			// Placed 32 × 0.25 = 8 units from cog toward the target position.
			this.beam.transform.position = (this.cog + (this.getTargetPosition() - this.cog).normalized * 32.0f * 0.25f);
			this.beam.rotationZ = this.beam.moveDirection = this.moveDirection;
		}

		/// <summary>開始</summary>
		protected override void Start() {
			base.Start();
			// The pool is created in Start, so createBullet depends on Start having run before the
			// Attack state fires.
			this.beamPool = new ObjectPool(this.Bullets[0], app.manager.GameManager.temp);
		}

		/// <summary>ビームの開放</summary>
		private void releaseBeam() {
			if(this.beam != null) {
				this.beam.erase();
				this.beam = null;
			}
		}

		/// <summary>死亡時</summary>
		protected override void onDie(GameModel owner) {
			base.onDie(owner);
			// The beam is erased on death as well, since the Attack finalizer alone may not run
			// then.
			this.releaseBeam();
		}
	}
}
