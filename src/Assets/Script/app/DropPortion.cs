/*
 * Potion pickup that never expires, registers an item icon on start, adds a potion when collected,
 * and cannot be collected while the player holds the maximum.
 */
namespace app {
	using System;
	
	using UnityEngine;
	
	using app.manager;

	public class DropPortion : DropItem {

		/// <summary>
		///　Start.
		/// </summary>
		protected override void start() {

			base.start();
			autoRelease = false;
			Singleton<GameManager>.Instance.registerIcon( this.gameObject, IconData.Type.Item);
		}

		protected override bool checkPickup() {
			if ( GameManager.player.isMaxPortion ){
				return(false);
			}
			return( base.checkPickup() );
		}

		public override void onPickup()
		{
			GameManager.player.addPortion(false);
		}
	}
}
