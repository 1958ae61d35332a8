/*
 * Heal pickup for HP or MP; setType picks the first or second heal icon.
 */
using UnityEngine;
namespace app {
	public class DropHeal : DropItem {
		public enum Type {
			HP,
			MP,
		}
		public Type type { get; private set; }
		public void setType( Type type ) {
			this.type = type;
			Renderer.sprite = (type == Type.HP) ? Singleton< InventoryManager >.Instance.Resource.HealIcon[ 0 ] : Singleton< InventoryManager >.Instance.Resource.HealIcon[ 1 ];
		}
		protected override void start() {
			base.start();
		}
		/// <summary>
		/// Refuses the pickup when the matching stat of the player is full; otherwise the base
		/// class decides.
		/// </summary>
		protected override bool checkPickup() {
			Player pl = app.manager.GameManager.player;
			switch( type ) {
			case Type.HP: {
				if( pl.isMaxHp ) {
					return false;
				}
			}
			break;
			case Type.MP: {
				if( pl.isMaxMp ) {
					return false;
				}
			}
			break;
			}
			return base.checkPickup();
		}

		/// <summary>
		/// HP pickups call addHP with 0.1 and MP pickups call addMP; each pushes its own battle log
		/// text, and both play the heal effect.
		/// </summary>
		public override void onPickup() {
			base.onPickup();
			Player pl = app.manager.GameManager.player;
			switch( type ) {
			case Type.HP: {
				pl.addHP( 0.1f );
				Singleton<app.manager.GameManager>.Instance.pushBattleLog( TextManager.getText(TextManager.Category.System2,13 ) );
			}
			break;
			case Type.MP: {
				pl.addMP();
				Singleton<app.manager.GameManager>.Instance.pushBattleLog( TextManager.getText(TextManager.Category.System2,14 ) );
			}
			break;
			}
			pl.setHealEffect();
		}

	}
}
