/*
 * Spawns one RIP per current-floor history entry, at most once per generator; update is polled and
 * retries until any history exists.
 */
using System;
using UnityEngine;
using app.manager;

namespace app {
	[Serializable]
	public class RIPGenerator {
		private bool ripGenerated { get; set; }
		private void generate(RIP resource) {
			var sm = Singleton<SystemManager>.Instance;
			for (int i = 0; i < sm.historyNum; i++) {
				var history = sm.historyList[i];
				if (history == null || history.floor != GameManager.floor) { continue; }

				// history is assigned after Instantiate returns, so it is still null during
				// RIP.Awake.
				MonoBehaviour.Instantiate(resource, new Vector3(history.positionX, history.positionY, 0), Quaternion.identity, GameManager.temp).history = history;
			}
		}

		public void update(RIP resource) {
			var sm = Singleton<SystemManager>.Instance;
			if (!ripGenerated && sm.historyNum > 0) { this.generate(resource); ripGenerated = true; }
		}
	}
}
