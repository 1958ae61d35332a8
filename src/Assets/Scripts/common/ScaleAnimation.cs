/*
 * Pulses the object's X and Y scale between Min and Max along a sine wave, one full period per
 * Cycle of stage-update time, while Z stays at 1.
 */
using app;
using app.manager;

using UnityEngine;

namespace app {
public class ScaleAnimation : PooledObject
{
	[SerializeField]
	public float Min = 0.5f;
	[SerializeField]
	public float Max = 1f;
	[SerializeField]
	public float Cycle = 60f;

	private Vector3 scale;

	private float timer { get; set; }
	private Transform trans { get; set; }

	private void Awake()
	{
		this.trans = base.transform;
		this.scale.z = 1f;
	}

	private void Update()
	{
		// Maps the phase to 0..1. Timer 0 gives 0.5, a quarter Cycle gives 1, and three quarters
		// gives 0.
		var x = (((timer / this.Cycle) * 6.2831855f).sin() + 1f) * 0.5f;
		x = Mathf.Lerp(this.Min, this.Max, x);
		this.scale.x = x;
		this.scale.y = x;
		this.trans.localScale = this.scale;

		this.timer += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.StageUpdate);
		if(this.timer > this.Cycle) {
			this.timer -= this.Cycle;
		}
	}
}
}
