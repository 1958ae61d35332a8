/*
 * Hides this object or plays an Animator state depending on scenario progress, checked on both
 * enable and start.
 */
using app;

using System;

using UnityEngine;

namespace app {
public class ScenarioActivator : MonoBehaviour
{
	[Serializable]
	public class Work
	{
		[SerializeField]
		public Scenario.ScenarioFlag Flag;
		[SerializeField]
		public int Progress;

		[SerializeField]
		public bool Activate;
		[SerializeField]
		public string AnimationName = string.Empty;
	}

	[SerializeField]
	private Work[] Works;


	private void OnEnable()
	{
		this.init();
	}

	private void Start()
	{
		this.init();
	}

	private void init()
	{
		var scenario = Singleton<SystemManager>.Instance.scenario;
		// Walks Works backwards and acts only on the last entry whose progress is met. An active
		// entry without an animation name simply stops the scan.
		for(var i = this.Works.Length - 1; i >= 0; --i){
			var work = this.Works[i];
			if(scenario.isProgress(work.Flag, work.Progress) == false) continue;
			if(work.Activate == false) {
				this.gameObject.SetActive(false);
				break;
			} else if(!string.IsNullOrEmpty(work.AnimationName)) {
				this.GetComponent<Animator>().Play(work.AnimationName);
				break;
			}
			break;
		}
	}
}
}
