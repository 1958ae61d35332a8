/*
 * Ball enemy that ignores terrain and homes on the player. Its Wait state runs updateSpeed every
 * frame through an endless event, with collision requested throughout. The ball accelerates toward
 * MaxSpeed, turns toward the player's cog by a limited angle per unit time, and moves. Hits from
 * anything other than a bullet knock it back 1 block with easing, reset its speed and return it to
 * Wait. setDamageState is overridden to do nothing.
 */
using UnityEngine;

namespace app {
	//回転型球体R
	public class EnemyBoundSphereR : Enemy {

		//--------------------------------------------------
		// 定数
		const float Accel = 0.1f;
		/// <summary>
		/// The speed cap. Starting at 0 with Accel 0.1, speed reaches 1.0 after 10 time units.
		/// </summary>
		const float MaxSpeed = 1.0f;
		/// <summary>
		/// The maximum turn per time unit, in radians, passed to angleTowards.
		/// </summary>
		const float AngleSpeed = 0.02f;

		//--------------------------------------------------
		// プロパティ
		/// <summary>速度</summary>
		private float speed { get; set; }

		/// <summary>ダメージを受けた方向</summary>
		private float damageDirection { get; set; }

		/// <summary>ダメージ経過時間</summary>
		private float damageTimer { get; set; }

		//--------------------------------------------------
		// 処理

		/// <summary>初期化</summary>
		protected override void Awake() {
			base.Awake();
			// Terrain collision is skipped, so the ball can travel straight through walls toward
			// the player.
			this.isNoTerrainHit = true; //地形判定を無視する

			this.createStateList<State>();

			//停止
			app.gamemodel.action.State wait = this.createState((int)State.Wait)
				.addSetupEvent(this.setupTargetDirection)
				.add(new app.gamemodel.action.RequestCollision(1) { always = true });

			// Endless keeps Wait from finishing, so the ball stays in Wait except while a Damage
			// knockback is running.
			wait.add(new app.gamemodel.action.GeneralEvent() { onUpdate = this.updateSpeed, always = true })
				.add(new app.gamemodel.action.Endless());

			//ダメージを受けた
			this.createState((int)State.Damage)
				.add(new app.gamemodel.action.MoveStraight(Extentions.block(1.0f), 10.0f) { useEasing = true, easing = EasingLerps.EasingInOutType.Quint })
				.addThinkFinishedEvent(() => { setState(State.Wait); });
		}

		/// <summary>ダメージを受けた場合の処理</summary>
		/// <param name="partsID">部位</param>
		protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) {
			base.onDamageHit(data, owner, partsID);
			// A hit that kills the ball does not knock it back.
			if(this.isDead) { return; }

			if(!(owner is app.bullet.Bullet)) {
				// The direction points from the attacker's cog to the ball's cog, so the 1-block
				// Damage move pushes the ball away from the attacker.
				this.moveDirection = (this.cog - owner.cog).radZ();
				this.setState(State.Damage, true);
				// The speed is reset to 0, so after the knockback the ball builds up speed again
				// from rest.
				this.speed = 0.0f;
			}
		}

		/// <summary>速度の更新</summary>
		private void updateSpeed() {
			// While the player is not found, the ball re-aims and stops instead of drifting.
			if(!this.isFind) {
				this.setupTargetDirection();
				this.speed = 0.0f;
				return;
			}

			//速度を上げる
			if(this.speed < 1.0f) {
				this.speed += Accel * this.deltaTime;
				// The min caps any overshoot past MaxSpeed. For example, speed 0.95 plus 0.1 gives
				// 1.05, which becomes 1.0.
				this.speed = this.speed.min(MaxSpeed);
			}

			//角度を合わせる
			float toPlayerRad = (app.manager.GameManager.player.cog - this.position).atan2();
			// Aims from the ball's position (not its cog) to the player's cog, turning at most
			// AngleSpeed × deltaTime toward it.
			this.moveDirection = this.moveDirection.angleTowards(toPlayerRad, AngleSpeed * this.deltaTime);

			//移動
			this.moveDelta(this.speed * this.moveDirection.cos(), this.speed * this.moveDirection.sin());
		}

		/// <summary>生成時の処理</summary>
		protected override void start() {
			base.start();
			// The starting heading is π/4, which updateSpeed then turns toward the player.
			this.moveDirection = Mathf.PI / 4.0f;
		}

		/// <summary>停止のセットアップ</summary>
		private void waitSetup() {
		}

		/// <summary>被ダメージ可能状態を設定する</summary>
		protected override void setDamageState() {
			//何もしない
		}
	}
}
