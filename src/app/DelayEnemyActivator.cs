/*
 * Pooled delay that plays a particle effect, activates the given enemy with its level once 30
 * units of default delta time have passed, and disposes itself at 90.
 */
using UnityEngine;
namespace app {
	public class DelayEnemyActivator : PooledObject {
		[SerializeField]	private ParticleSystem Particle;

		int level { get; set; }
		Enemy enemy { get; set; }
		float timer { get; set; }
		int rno { get; set; }

		public void setup( Enemy enemy, int level ) {
			this.enemy = enemy;
			this.level = level;
			timer = 0.0f;
			rno = 0;
			Particle.Play();
		}

		void Update() {
			timer += app.manager.DeltaTimeController.getDeltaTime( app.manager.DeltaTimeController.Type.DEFAULT );
			if( rno == 0 ) {//	出現まで
				if( timer >= 30.0f ) {
					// Faces the enemy by the angle of its position plus pi before it is activated.
					enemy.moveDirection = enemy.transform.position.atan2() + Mathf.PI;
					enemy.level = level;
					enemy.gameObject.SetActive(true);
					rno ++;
				}
			}
			else if( rno == 1 ) {//	終了まで
				if( timer >= 90.0f ) {
					dispose();
				}
			}
		}
	}
}
