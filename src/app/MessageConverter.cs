/*
 * Component holding a private text asset property and an empty Start method.
 */
using UnityEngine;

namespace app {
	public class MessageConverter : MonoBehaviour {
		private TextAsset csvFile { get; set; }

		void Start() {
		}
	}
}
