/*
 * Acts as an interactable that registers with GameManager on Start. When used, it spawns the
 * MidBoss prefab at its own position under tempParent, gives it the floor's base level and a fresh
 * random seed, and then destroys itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using app;
using app.manager;

namespace app {
	public class EnemyGate : MonoBehaviour, Interactable {
		[SerializeField] private GameObject MidBoss;
		public Vector3 position => transform.position;
		public bool isDisposed { get; set; }
		public float maxTime => 150f;

		public string text => "警告 強敵";

		public bool interacted {get; set;} = false;
		
		public bool isActive => true;
		
		/// <summary>
		/// Written as 32 squared, not as a plain distance.
		/// </summary>
		public float range => 32f * 32f;

		public void onInteract() {
			var boss = Instantiate(
				MidBoss,
				position,
				Quaternion.identity,
				GameManager.Instance.tempParent
			).GetComponent<Enemy>();
			// フロアの敵と同じく、フロアのレベルで出す
			boss.level = GameManager.Instance.baseLevel;
			boss.randomSeed = AppRandom.itemRandom.Next();

			Destroy(gameObject);
		}
		
		void Start() {
			GameManager.Instance.registerInteractable(this);
		}
		
		void OnDestroy() {
			// Flags the gate as gone once Unity destroys it, including after onInteract.
			isDisposed = true;
		}
	}
}
