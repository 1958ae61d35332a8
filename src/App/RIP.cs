/*
 * One-hit enemy-category character carrying a history entry as its message; it drops an HP heal
 * when hit and registers with the game manager each frame the player is in range.
 */
using System;
using UnityEngine;
using app.manager;

namespace app {
	public class RIP : Character {
		public History history { get; set; } = null;

		/// <summary>
		/// Reads "empty" until a generator assigns history after instantiation.
		/// </summary>
		public string message { get { return history == null ? "empty" : history.ToString(); } }

		protected override CharacterParameterResource characterParameter { get { return null; } }

		public RIP next { get; set; }
		public RIP prev { get; set; }

		protected override void Awake() {
			base.Awake();
			this.localCategory = GameModel.Category.Enemy;
			this.maxHP = this.hp = 1;
		}

		protected override void Update() {
			base.Update();

			if (this.isStatus(CharacterStatus.DieEnd)) { GameObject.Destroy(this.gameObject); return; }

			this.requestCollider(0);

			// Squared-distance test: within 32 units, compared against 32*32 = 1024.
			if (GameManager.player.position.lengthXYSq(this.position) <= (32 * 32)){
				Singleton<GameManager>.Instance.registerRIP(this);
			}
		}

		protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) {
			var gm = Singleton<GameManager>.Instance;
			gm.setHeal(position, DropHeal.Type.HP);
			base.onDamageHit(data, owner, partsID);
		}
	}
}
