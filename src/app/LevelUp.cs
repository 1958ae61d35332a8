/*
 * Plays the level-up sound, raises the object 32 units over 12 seconds, holds it for 30 seconds,
 * then deactivates it. A DOTween sequence and Update both drive this timeline with the same
 * numbers.
 */
using UnityEngine;
using DG.Tweening;
using app.manager;

namespace app {
	public class LevelUp : MonoBehaviour {
		private Vector3 pos;
		private float timer;

		void OnEnable() {
			this.transform.localPosition = Vector3.zero;
			pos = Vector3.zero;
			timer = 0f;

			DOTween.Sequence().Append( this.transform.DOLocalMoveY( 32f, 12f ) ).AppendInterval( 30f ).AppendCallback( () => {
				this.gameObject.SetActive( false );
			} );

			Singleton<SEManager>.Instance.RequestSE( SEManager.SEType.LevelUp );
		}

		void Update() {
			this.timer += DeltaTimeController.getDeltaTime();

			if ( this.timer <= 12f ) {
				// At timer 6 the height is 16.
				this.pos.y = 32f * ( this.timer / 12f );
				this.transform.localPosition = this.pos;

				return;
			} else if ( this.timer >= ( 12f + 30f ) ) {
				this.gameObject.SetActive( false );

				return;
			}

			this.pos.y = 32f;
			this.transform.localPosition = this.pos;
		}
	}
}
