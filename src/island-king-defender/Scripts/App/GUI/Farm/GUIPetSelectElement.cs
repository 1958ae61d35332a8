/*
 * Fills one pet row after the list that creates it has assigned the pet. The row gets two skill
 * buttons, the name, a level and experience line, a take button and a picture chosen by the pet's
 * category. UniRx polling of the pet's exp and of the system manager's selected pet keeps the
 * level line and the take-button label current. Each subscription is tied to the row's game
 * object.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


namespace app
{
	public class GUIPetSelectElement : MonoBehaviour
	{
		[SerializeField]
		Text LevelText = default;
		[SerializeField]
		GUIPetSkillButton SkillButtonA = default;
		[SerializeField]
		GUIPetSkillButton SkillButtonB = default;
		[SerializeField]
		Text Name = default;
		[SerializeField]
		Button Take = default;
		[SerializeField]
		Text TakeText = default;
		[SerializeField]
		public Button BreakUp = default;
		[SerializeField]
		Image Image = default;
		public GUIMessageBox skillMessageBox { get; set; }
		public PetData.Work pet { get; set; }

		private void Start()
		{
			// Start runs after the creator has set pet on the new instance, so a row without a pet
			// is hidden instead of being filled.
			if (pet == null)
			{
				gameObject.SetActive(false);
				return;
			}

			var skillA = pet.getSkill(0);
			SkillButtonA.MessageBox = skillMessageBox;
			SkillButtonA.setup(pet, skillA);

			var skillB = pet.getSkill(1);
			SkillButtonB.MessageBox = skillMessageBox;
			SkillButtonB.setup(pet, skillB);

			Name.text = pet.name;
			// ObserveEveryValueChanged also emits the first value it sees, so the level text is
			// filled right away and is rebuilt whenever exp changes.
			this.ObserveEveryValueChanged(x => x.pet.exp).Subscribe(_ => updateLevelText()).AddTo(gameObject);
			Take.OnClickAsObservable().Subscribe(_ => onTakeClicked()).AddTo(gameObject);
			Singleton<SystemManager>.Instance.ObserveEveryValueChanged(s => s.pet).Subscribe(x => updateTakeText()).AddTo(gameObject);

			int category = (int)pet.category;
			// Categories past the end of the loaded sprite list keep the prefab's image.
			if (category < FarmController.Instance.EnemyImages.Count)
			{
				Image.sprite = FarmController.Instance.EnemyImages[category];
			}
		}

		void updateLevelText()
		{
			var level = TextManager.getText(TextManager.Category.System, 51);
			// Builds "label.level", a newline, then "label.exp/next". For example, level 3 with 40
			// exp and a next value of 100 gives "<51>.3" on the first line and "<52>.40/100" on
			// the second.
			LevelText.text = AppString.build(level).
				Append('.').
				Append(pet.level).
				Append('\n').
				Append(TextManager.getText(TextManager.Category.System, 52)).
				Append('.').
				Append(pet.exp).
				Append('/').
				Append(MasterTable.getNextPetExp(pet.level)).
				ToString();
		}

		void updateTakeText()
		{
			// The check is a reference comparison, so text 67 is shown only on the row whose pet
			// object is the one currently taken; every other row shows text 65.
			TakeText.text = Singleton<SystemManager>.Instance.pet == pet ? TextManager.getText(TextManager.Category.System2, 67) : TextManager.getText(TextManager.Category.System2, 65);
		}

		void onSkillClicked(MasterTable.PetSkills p)
		{
		}

		void onTakeClicked()
		{
			FarmController.Instance.take(pet);
			// The label is refreshed at once instead of waiting for the per-frame check on the
			// selected pet.
			updateTakeText();
		}
	}
}
