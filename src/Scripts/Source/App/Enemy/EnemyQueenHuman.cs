/*
 * Plays a short ending sequence on two sprites, an effect and a label, then calls gameClear on the
 * linked Queen. Awake starts colour tweens on both sprites, and when the first tween finishes the
 * effect object is enabled. Update then steps through three phases, 180 units of main delta time
 * apart and counted from Awake. It shows the label and fades its text in, then fades everything
 * out and stops the particles, and finally hides itself and the effect.
 */
using System;
using DG.Tweening;
using UnityEngine;
using app.enemy;
using app.manager;
using UnityEngine.UI;

namespace app {

	public class EnemyQueenHuman : MonoBehaviour {

		[SerializeField]
		private SpriteRenderer[] Sprites;
		[SerializeField]
		private GameObject Effect;
		[SerializeField]
		private EnemyQueen Queen;
		[SerializeField]
		private GameObject Label;
		[SerializeField]
		private Text Text;

		private float timer {
			get;
			set;
		}
		private int rno {
			get;
			set;
		}

		void Awake() {
			Sprites[0].DOColor(Color.white, 60).OnComplete(startEffect);
			Sprites[1].DOColor(new Color(0, 0.65f, 1), 60);
		}

		private void startEffect() {
			Effect.SetActive(true);
		}

		void Update() {
			timer += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Main);
			// rno is the phase index; after phase 2 it becomes 3, which matches no case, so
			// gameClear is reached once.
			switch (rno) {
				case 0:
					if (timer >= 180) {
						Label.gameObject.SetActive(true);
						Text.DOColor(Color.white, 30);
						timer = 0;
						rno++;
					}
					break;
				case 1:
					if (timer >= 180) {
						Text.DOColor(new Color(1, 1, 1, 0), 30);
						Sprites[0].DOColor(new Color(1, 1, 1, 0), 60);
						Sprites[1].DOColor(new Color(1, 1, 1, 0), 60);
						Effect.GetComponent<ParticleSystem>().Stop();
						timer = 0;
						rno++;
					}
					break;
				case 2:
					if (timer >= 180) {
						gameObject.SetActive(false);
						Effect.gameObject.SetActive(false);
						Queen.gameClear();
						timer = 0;
						rno++;
					}
					break;
			}
		}
	}
}
