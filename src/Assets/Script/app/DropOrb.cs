/*
 * Material pickup that always inhales; setup picks the sprite by material index, and collecting it
 * adds that material and, in Base play mode, requests a save.
 */
namespace app {
	using UnityEngine;
	
	using app.manager;

	public class DropOrb : DropItem {
		public Inventory.Material type { get; private set; }

		private void Awake() {
			this.isInhale=true;
		}

		public void setup( Inventory.Material type ) {
			this.type=type;
			this.Renderer.sprite = Singleton<InventoryManager>.Instance.Resource.Materials[(int)this.type];
		}

		public override void onPickup()
		{
			base.onPickup();

			InventoryManager.inventory.addMaterial(this.type);

			if ( Singleton<SystemManager>.Instance.playMode == SystemManager.PlayMode.Base) {
				Singleton<SystemManager>.Instance.requestSave(false, AppSaveData.SaveOption.Normal);
			}
		}
	}
}
