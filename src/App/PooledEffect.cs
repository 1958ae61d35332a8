/*
 * Disposes a pooled particle effect once its particle system stops playing.
 */
using UnityEngine;

namespace app {
	public class PooledEffect : PooledObject {
		[SerializeField]
		private ParticleSystem Particle = null;

		private void Update() {
			if (!Particle.isPlaying){
				this.dispose();
			}
		}
	}
}
