/*
 * Applies a post-process pass by blitting each rendered frame through one material picked in
 * Start. That material comes from GameManager.filterIndex unless the inspector overrides it. Start
 * also subscribes to colorIndex, player dying and targetColor changes. A pending targetColor
 * starts a blend from the current stage color to a stage profile, and when the blend ends it
 * commits colorIndex. With a CustomProfile, the blend instead runs between its first two profiles
 * over 3 seconds. setupColor writes _Color0 and _Color1, and bullet time or dying overrides the
 * profile colors.
 */
using System;
using UnityEngine;
using UniRx;
using app.manager;

namespace app
{
	/// <summary>
	/// 画面に描かれた後、特殊効果を書けるコンポーネント
	/// </summary>
	public class Filter : MonoBehaviour
	{
		/// <summary>色の番号（changeColor の index）</summary>
		public static class Type { public const int Wave = 0; }

		#region 変数
		public Material[] Materials;
		Material mat;
		[SerializeField] int MaterialIndex = -1;		// -1=Profileで指定された値に変える
		[SerializeField] int ColorIndex = -1;           // -1=Materialが指定された値に変える
		[SerializeField] StageColor CustomProfile;      // 存在するとき、置き換える
		/// <summary>
		/// Accumulated game time that drives the bullet-time pulse; it is never reset.
		/// </summary>
		float tm;
		#endregion
		#region プロパティ
		bool isLerp { get; set; }           // true=変化中
		float lerpTimer { get; set; }       // 色変更の経過
		float lerpDuration { get; set; }    // 色変更にかかる時間
		/// <summary>
		/// -1 means no pending color change; isLerping reads this.
		/// </summary>
		public int targetColor { get; private set; } = -1;           // 変更先の色
		static Vector4 dyingColor = new Vector4(0.5f, 0, 0, 0);
        static Vector4 brColor0 = new Vector4(0.0f, 0.1f, 0.2f, 0);
        static Vector4 brColor1 = new Vector4(-0.4f, -0.2f, 0.0f, 0);

        StageColor.ColorProfile profile { get; set; } = new StageColor.ColorProfile();
		#endregion

		#region メソッド
		/// <summary>
		/// This sets only the target; the targetColor subscription in Start sets isLerp once it
		/// sees a value of 0 or more, and OnRenderImage then runs the blend.
		/// </summary>
		public void changeColor(int index, float duration)
		{
			lerpDuration = duration;
			lerpTimer = 0;
			targetColor = index;
		}

		public bool isLerping { get { return targetColor >= 0; } }

		public void setTexture(Texture tex)
		{
			// Writes to Materials[0] whichever material was selected.
			Materials[0].SetTexture("_SubTex", tex);
		}

		private void Start()
		{
			if (GameManager.Instance != null)
			{
				int index = GameManager.Instance.filterIndex;
				if (MaterialIndex >= 0)
				{
					index = MaterialIndex;
				}
				if (ColorIndex >= 0)
				{
					// Writing colorIndex here also fires the colorIndex subscription below once it
					// is set up.
					GameManager.Instance.colorIndex = ColorIndex;
				}

				if (index < 0)
				{
					// A negative index turns the component off, so no filter pass is drawn.
					enabled = false;
					return;
				}
				mat = Materials[index];
				GameManager.Instance.ObserveEveryValueChanged(x => x.colorIndex).Subscribe((_) =>
				{ updateColor(); }).AddTo(gameObject);
				GameManager.Instance.ObserveEveryValueChanged(x => x.playerI.isDying).Subscribe((_) =>
				{ updateColor(); }).AddTo(gameObject);

				this.ObserveEveryValueChanged(x => targetColor).Where(x => x >= 0).Subscribe((_) =>
				{
					isLerp = true;
				});
			}
            else
                mat = Materials[MaterialIndex];
		}

		private void updateColor()
		{
			var col = GameManager.Instance.stageColor;
			setupColor(col);
		}

		private void lerpColor(StageColor.ColorProfile a, StageColor.ColorProfile b, float rate)
		{
			profile.FilterColorA = Color.Lerp(a.FilterColorA, b.FilterColorA, rate);
			profile.FilterColorB = Color.Lerp(a.FilterColorB, b.FilterColorB, rate);
		}

		/// <summary>
		/// フィルタ用マテリアルに色を設定する。
		/// </summary>
		/// <param name="col">色設定</param>
		private void setupColor(StageColor.ColorProfile col)
		{
			if (col == null)
			{
				if(GameManager.player.isBulletTime)
				{
					tm += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Game);
					// The sine of tm*0.1 is mapped from -1..1 to 0..1, so _Color0 swings between
					// brColor0 and brColor1; at tm 0 the rate is 0.5.
					mat.SetVector("_Color0", Color.Lerp(brColor0, brColor1, (((tm * 0.1f).sin() + 1) * 0.5f)));
					mat.SetVector("_Color1", brColor1);
				}
				else if(GameManager.player.isDying)
				{
					mat.SetVector("_Color0", dyingColor);
					// With no profile, dying tints only _Color0 and clears _Color1.
					mat.SetVector("_Color1", Vector4.zero);
                }
				else
				{
					mat.SetVector("_Color0", Vector4.zero);
					mat.SetVector("_Color1", Vector4.zero);
				}

				return;
			}

			if (GameManager.Instance != null)
			{
				if(GameManager.player.isBulletTime)
				{
					tm += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Game);
					mat.SetVector("_Color0", Color.Lerp(brColor0, brColor1, (((tm * 0.1f).sin() + 1) * 0.5f)));
					mat.SetVector("_Color1", brColor1);
				}
				else if(GameManager.player.isDying)
				{
					mat.SetVector("_Color0", dyingColor);
					mat.SetVector("_Color1", col.FilterColorB);
				}
				else
				{
					mat.SetVector("_Color0", col.FilterColorA);
					mat.SetVector("_Color1", col.FilterColorB);
				}
			}
			else
			{
				mat.SetVector("_Color0", col.FilterColorA);
				mat.SetVector("_Color1", col.FilterColorB);
			}
        }

		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			// Here lerpTimer rises while isLerp and falls otherwise, and the rate is lerpTimer/3
			// clamped to 0..1; for example, 1.5 seconds gives 0.5.
			if (CustomProfile != null)
			{
				if (isLerp)
				{
					lerpTimer += Time.deltaTime;
				}
				else
				{
					lerpTimer -= Time.deltaTime;
				}

				lerpColor(CustomProfile.Profiles[0], CustomProfile.Profiles[1], (lerpTimer / 3).clamp());
				setupColor(profile);
			}
			else
			{
				if (isLerp)
				{
					if (profile == null)
						profile = new StageColor.ColorProfile();

					lerpTimer += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.UISecond);

					// On completion the target is committed to colorIndex, whose subscription
					// recolors from the new stage color, and targetColor returns to -1.
					if (lerpTimer >= lerpDuration)
					{
						isLerp = false;
						GameManager.Instance.colorIndex = targetColor;
						targetColor = -1;
					}
					else
					{
						var a = GameManager.Instance.stageColor;
						var b = GameManager.Instance.StageColor.Profiles[targetColor];
						// For example, 0.5 of a 2 second duration gives rate 0.25 toward the
						// target profile.
						lerpColor(a, b, lerpTimer / lerpDuration);
						setupColor(profile);
					}
				}
				else if (GameManager.Instance != null)
				{
					var col = GameManager.Instance.stageColor;
					setupColor(col);
				}
			}

			Graphics.Blit(source, destination, mat);
		}

		[ContextMenu("Start")]
		public void requestLerp()
		{
			lerpTimer = 0;
			isLerp = true;
		}
		[ContextMenu("Finish")]
		public void stopLerp()
		{
			// Setting 3 gives rate 1 in the CustomProfile branch, which then counts down toward
			// profile 0 because isLerp is false.
			lerpTimer = 3;
			isLerp = false;
		}
		#endregion
	}
}
