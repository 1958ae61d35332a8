/*
 * Shakes a transform for a set time with random x/y jitter that shrinks linearly to zero; setup
 * starts a shake and LateUpdate applies it each frame. Fixed mode overwrites x and y around zero.
 * UseOffset only fills the public offset for other code to apply. The default mode adds jitter to
 * the current position and restores the Start-time position at the end.
 */
using UnityEngine;
using app.manager;

namespace app {
	public class JointShakeController : MonoBehaviour {
		[SerializeField] private bool UseOffset;
		[SerializeField] private bool Fixed;

		[System.NonSerialized] public Vector3 offset;

		private float amp { get; set; } = 0.1f;
		private Transform cachedTransform { get; set; }

		private float timer { get; set; }
		private float maxTime { get; set; }

		private Vector3 original { get; set; }

		private void Start() {
			this.cachedTransform = this.transform;
			this.original = this.transform.localPosition;
		}

		public void setup( float _amp, float _timer ) {
			this.amp = _amp;
			this.maxTime = this.timer = _timer;
		}

		private void LateUpdate() {
			if ( this.timer <= 0f ) {
				return;
			}

			this.timer -= DeltaTimeController.getDeltaTime();
			// Clamping makes the end branch run exactly once; on later frames the method leaves at
			// the first check.
			this.timer = Mathf.Max( this.timer, 0f );

			if ( this.timer <= 0f ) {
				// 終了
				if ( this.Fixed ) {
					this.cachedTransform.localPosition = Vector3.zero;
				} else if ( this.UseOffset ) {
					this.offset = Vector3.zero;
				} else {
					this.cachedTransform.localPosition = this.original;
				}
				return;
			}

			// For example, amp 0.1 with half the time left gives jitter within ±0.05.
			float amp = this.amp * ( this.timer / this.maxTime );

			if ( this.Fixed ) {
				Vector3 vec = this.cachedTransform.localPosition;
				vec.x = Random.Range( -amp, amp );
				vec.y = Random.Range( -amp, amp );
				this.cachedTransform.localPosition = vec;
			} else if ( this.UseOffset ) {
				this.offset.x = Random.Range( -amp, amp );
				this.offset.y = Random.Range( -amp, amp );
			} else {
				Vector3 vec = this.cachedTransform.localPosition;
				vec.x += Random.Range( -amp, amp );
				vec.y += Random.Range( -amp, amp );
				this.cachedTransform.localPosition = vec;
			}
		}
	}
}
