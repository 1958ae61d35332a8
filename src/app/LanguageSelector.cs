/*
 * Shows only the listed object whose index equals the configured language number, both on enable
 * and again whenever TextManager.language changes.
 */
using System.Collections.Generic;
using UnityEngine;
using app;
using app.manager;

namespace app {
	public class LanguageSelector : MonoBehaviour {
		[SerializeField] private List<GameObject> Objects;
		[SerializeField] private bool CheckAlways;

		private TextManager.Language lang;

		private void OnEnable() {
			this.setup();
		}

		private void setup() {
			for ( int i = 0; i < Objects.Count; i++ ) {
				Objects[i].SetActive( i == Singleton<SystemManager>.Instance.configuration.language );
			}
		}

		private void Update() {
			if ( lang != TextManager.language ) {
				lang = TextManager.language;
				this.setup();
			}
		}
	}
}
