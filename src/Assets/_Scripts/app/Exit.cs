/*
 * Implements an exit point that the player operates through Interactable after Start registers it
 * with GameManager. It is usable when it marks an area end, or once GameManager reports the exit
 * key. Operating it at an area end marks the stage cleared. Otherwise it requests an exit and
 * plays the warp sound.
 */
using UnityEngine;
using app.manager;

namespace app
{
	/// <summary>
	/// 脱出口
	/// </summary>
	public class Exit : MonoBehaviour, Interactable
	{
		#region 変数
		[SerializeField] SpriteAnimation Sprite;		// 影用画像
		[SerializeField] bool AreaEnd;					// True=エリアの終参照
		[SerializeField] GameObject Lighting;			// 光
		#endregion
		#region プロパティ
		bool isFirst { get; set; }
		#region Interactable
		/// <summary>
		/// 0.15 * 1000 gives 150.
		/// </summary>
		public float maxTime { get { return 0.15f * 1000; } }       // 操作にかかる時間
		public string text { get { return TextManager.getText(TextManager.Category.System2, 83); } }   // 操作説明文
		public bool isDisposed { get; set; }                        // True=破棄されてるか
		public float range { get { return 32 * 32; } }                  // 操作範囲
		public Vector3 position { get { return transform.position; } }  // 座標
		public bool interacted { get; set; }                        // true=操作された
		/// <summary>
		/// An area-end exit is usable from the start; any other exit waits for hasExitKey, which
		/// ExitKey sets on pickup.
		/// </summary>
		public bool isActive { get { return AreaEnd || GameManager.Instance.hasExitKey; } }                    // true=操作できる状態か
		#endregion
		#endregion
		#region メソッド
		private void Start()
		{
			GameManager.Instance.registerInteractable(this);
		}

		/// <summary>
		/// 操作時動作
		/// </summary>
		public void onInteract()
		{
			if (AreaEnd)    // エリア終
			{
				GameManager.Instance.isCleared = true;
			}
			else   // 脱出
			{
				GameManager.Instance.requestExit = true;
				SEManager.Instance.RequestSE(SEManager.SEType.Warp);
			}
		}

		private void Update()
		{
			// 使えるようになった瞬間
			if (!isFirst && isActive)
			{
				// isFirst latches, so the shadow sprite switches to animation index 1 and the
				// light turns on only once, on the first frame isActive is true; nothing resets
				// it.
				Sprite.setAnimationIndex(1);
				Lighting.SetActive(true);
				isFirst = true;
			}
		}

		private void OnDestroy()
		{
			// This raises the Interactable disposed flag when the object is destroyed.
			isDisposed = true;
		}
		#endregion
	}
}
