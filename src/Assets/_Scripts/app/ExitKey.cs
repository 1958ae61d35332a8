/*
 * Implements a drop item that is picked up directly and not auto-released; picking it up sets
 * GameManager's exit-key flag, which makes non-area-end Exit objects usable, and plays the
 * item-get sound.
 */
using UnityEngine;
using app.manager;

namespace app
{
	/// <summary>
	/// 脱出キー
	/// </summary>
	public class ExitKey : DropItem
	{
		#region Monobehaviour
		private void Awake()
		{
			pickupMode = PickupMode.Direct;     // 直接拾えるように
			autoRelease = false;
		}
		#endregion
		#region メソッド
		/// <summary>
		/// 拾われたとき
		/// </summary>
		public override void onPickup()
		{
			base.onPickup();

			GameManager.Instance.hasExitKey = true;
			SEManager.Instance.RequestSE(SEManager.SEType.ItemGet);
		}
		#endregion
	}
}
