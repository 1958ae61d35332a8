/*
 * Item pickup carrying an ItemData that never expires, registers an item icon on start, adds the
 * item when collected, and refuses collection while the inventory is full.
 */
namespace app {
	using System;
	
	using UnityEngine;
	
	using app.manager;

	public class DropWeapon : DropItem {

		public ItemData itemData { get; set; }

		public override void onPickup()
		{
			base.onPickup();

			// The log and sound run only when addItem succeeds; the save request below runs either
			// way in Base mode.
			if( GameManager.inventory.addItem( this.itemData ) ) {
                Singleton< GameManager >.Instance.pushBattleLog( this.itemData.detail );
                Singleton< SEManager >.Instance.RequestSE( SEManager.SEType.ItemGet );
			}

			if ( Singleton<SystemManager>.Instance.playMode == SystemManager.PlayMode.Base) {
				Singleton<SystemManager>.Instance.requestSave(false, AppSaveData.SaveOption.Normal);
			}
		}

		/// <summary>
		///　Start.
		/// </summary>
		protected override void start(){
			base.start();
			autoRelease = false;
            Singleton< GameManager >.Instance.registerIcon( this.gameObject, IconData.Type.Item );
		}

		protected override bool checkPickup() {
			if ( GameManager.inventory.isFull ){
				// This runs before the range test, so the message is set on every check while the
				// inventory is full, wherever the player is.
				Singleton< GameManager >.Instance.setCommonMessage(transform.position, TextManager.getText(TextManager.Category.System2, 6) + " " + this.itemData.detail);
				return(false);
			}
			return( base.checkPickup() );
		}
	}
}
