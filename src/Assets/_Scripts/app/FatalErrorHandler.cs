/*
 * Shows SystemManager's stored error message in a message box at start. The OK button stays
 * disabled while the message and object ID are sent through LeaderboardManager. After the send, OK
 * is enabled, and clicking it force-crashes the application as a fatal error.
 */
using System;
using UnityEngine;
using UniRx.Async;
using UniRx;
using UnityEngine.Diagnostics;

namespace app
{
	public class FatalErrorHandler : MonoBehaviour
	{
		#region 変数
		[SerializeField] GUIMessageBox MessageBox;
		#endregion
		#region メソッド
		/// <summary>
		/// 起動時に、エラー文字を表示する
		/// </summary>
		async void Start()
		{
			MessageBox.gameObject.SetActive(true);
			MessageBox.text = Singleton<SystemManager>.Instance.errorMessage;
			MessageBox.enableOK();
			MessageBox.buttonOKEnabled = false;

			await LeaderboardManager.SendError(new Error()
			{
				uniqID = Singleton<SystemManager>.Instance.objectID,
				log = Singleton<SystemManager>.Instance.errorMessage,
			});

			// This line runs only after the await returns, so the player cannot leave before the
			// error send has completed.
			MessageBox.buttonOKEnabled = true;
			MessageBox.ButtonOK.OnClickAsObservable().Subscribe((_) =>
			{
				OnExit();
			});
		}

		/// <summary>
		/// クラッシュさせて、終了する
		/// </summary>
		public void OnExit()
		{
			UnityEngine.Diagnostics.Utils.ForceCrash(ForcedCrashCategory.FatalError);
		}
		#endregion
	}
}
