/*
 * On every enable, passes Table and ID to SEManager.RequestSE unless no SEManager instance exists.
 */
using app.manager;

using UnityEngine;

namespace app {
public class SERequester : MonoBehaviour {
	[SerializeField]
	private int Table;
	[SerializeField]
	private int ID;

	private void OnEnable() {
		Singleton<SEManager>.Instance?.RequestSE(this.Table, this.ID);

	}
}
}
