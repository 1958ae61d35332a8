/*
 * Starts loading the scene named in SystemManager.nextSceneName, if one is set. Meanwhile it
 * animates the label by appending zero to three dots, stepping once per second.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace app {
	public class LoadingManager : MonoBehaviour {
		[SerializeField] private Text Text;

		private string text { get; } = "加载中";
		private float timer { get; set; }
		private int count { get; set; }

		private void Start() {
			if ( !string.IsNullOrEmpty( Singleton<SystemManager>.Instance.nextSceneName ) ) {
				SceneManager.LoadSceneAsync( Singleton<SystemManager>.Instance.nextSceneName );
			}
		}

		private void Update() {
			this.timer += Time.deltaTime;

			if ( this.timer >= 1.0f ) {
				// Subtracting instead of zeroing keeps the leftover time, so the rhythm does not
				// drift.
				this.timer -= 1f;

				this.count++;
				this.count %= 4;

				StringBuilder sb = AppString.build( this.text );
				for ( int i = 0; i < count; i++ ) {
					sb.Append( '.' );
				}
				this.Text.text = sb.ToString();
			}
		}
	}
}
