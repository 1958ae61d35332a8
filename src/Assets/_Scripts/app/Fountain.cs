/*
 * Implements a healing fountain that the player operates through Interactable. Start registers it,
 * loads its prompt text and watches the player's isMaxPortion, so the fountain is usable only
 * while that flag is false. Operating it calls addPortion(true), marks it disposed and switches
 * off its light and particles.
 */
using System;
using UnityEngine;
using UniRx;
using app.manager;

namespace app
{
	/// <summary>
	/// 回復できる噴水
	/// </summary>
	public class Fountain : MonoBehaviour, Interactable
	{
		#region インスペクタ 変数
		[SerializeField] GameObject Lighting;	// 光
		[SerializeField] GameObject Effect;		// 粒子
		#endregion
		#region プロパティ
		#region Interactable
		/// <summary>
		/// 0.09 * 1000 gives 90, shorter than the exit's 150.
		/// </summary>
		public float maxTime { get { return 0.09f * 1000; } }       // 操作にかかる時間
		public string text { get { return _text; } }         // 操作説明文
		public bool isDisposed { get; set; }                        // True=破棄されてるか
		public Vector3 position { get { return transform.position; } }  // 座標
		public bool interacted { get; set; }                        // true=操作された
		public bool isActive { get { return _isActive; } }                    // true=操作できる状態か
		/// <summary>
		/// 64 squared, four times the exit's 32 squared.
		/// </summary>
		public float range { get { return 64 * 64; } }
		#endregion
		bool _isActive = true;
		string _text { get; set; }
		#endregion
		#region メソッド
		private void Start()
		{
			GameManager.Instance.registerInteractable(this);
			_text = TextManager.getText(TextManager.Category.System2, 3);

			GameManager.player.ObserveEveryValueChanged(a => a.isMaxPortion).Subscribe((bool a) =>
			{
				_isActive = !a;
			}).AddTo(gameObject);
		}

		/// <summary>
		/// 操作時動作
		/// </summary>
		public void onInteract()
		{
			// isDisposed is set on use as well as in OnDestroy.
			isDisposed = true;
			GameManager.player.addPortion(true);

			Lighting.SetActive(false);
			Effect.SetActive(false);
		}

		private void OnDestroy()
		{
			isDisposed = true;
		}
		#endregion
	}
}
