/*
 * Ranged form of EnemyAttackerSub. After base.Awake builds all the states, it calls createState
 * for AttackEnd again with the same animation, collision and 8-unit timer, plus a sequence that
 * fires one pooled bullet 4 units into the state. The pool is built in Awake only when
 * EnemyManager.Instance exists.
 */
namespace app {
	//サブ兵器(回避特性無し)・弾生成
	public class EnemyAttackerSubR : EnemyAttackerSub {

		/// <summary>弾プール</summary>
		private ObjectPool bulletPool { get; set; }

		/// <summary>弾を生成する</summary>
		private void createBullet() {
			app.bullet.Bullet bullet = this.bulletPool.request<app.bullet.Bullet>(app.manager.GameManager.temp);
			// The bullet spawns one unit ahead of cog along moveDirection and flies along that
			// same angle.
			bullet.position = this.cog + new UnityEngine.Vector3(this.moveDirection.cos(), this.moveDirection.sin());
			bullet.moveDirection = bullet.rotationZ = this.moveDirection;
			bullet.level = this.level;
			bullet.owner = this;
		}
		protected override void Awake() {
			base.Awake();

			//少し待ってから弾を生成
			var attack = new app.gamemodel.action.Sequence()
				.wait(4.0f, false)
				.add(this.createBullet, false);

			// This AttackEnd has the same steps as the base version, plus the delayed bullet
			// sequence.
			this.createState((int)ESState.AttackEnd)
				.add(new app.gamemodel.action.PlayAnimation3(MultiAnimationHashes.AttackEnd))
				.add(new app.gamemodel.action.RequestCollision(1))
				.add(new app.gamemodel.action.Timer(8.0f))
				.add(attack)
				.addThinkFinishedEvent(() => {
					this.setState(ESState.Wait);
					this.attackTimer = 0.0f;
				});

			// The pool is created only when EnemyManager.Instance is present, but its parent is
			// GameManager.temp.
			if(app.manager.EnemyManager.Instance != null) {
				this.bulletPool = new app.ObjectPool(this.Bullets[0], app.manager.GameManager.temp);
			}
		}
	}
}
