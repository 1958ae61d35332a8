/*
 * Builds one pet row per entry in the system manager's pet data each time the panel is enabled,
 * and runs a two-step break-up flow. A row's break-up button opens a yes/no message box and
 * remembers that row; the yes button then passes the pet to the farm controller and removes the
 * row.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;


namespace app
{
	public class GUIPetSelect : MonoBehaviour
	{
		[SerializeField]
		GUIPetSelectElement Element = default;
		[SerializeField]
		Transform Content = default;
		[SerializeField]
		GUIMessageBox SkillMessageBox = default;
		[SerializeField]
		GUIMessageBox BreakupMessageBox = default;
		GUIPetSelectElement currentElement { get; set; }

		private void OnEnable()
		{
			if (Singleton<SystemManager>.Instance.petData == null) return;
			// Old rows are cleared first so that enabling the panel again rebuilds the list
			// instead of adding a second copy.
			Content.gameObject.destroyChildren();

			foreach (PetData.Work pet in Singleton<SystemManager>.Instance.petData.works)
			{
				GUIPetSelectElement e = UnityEngine.Object.Instantiate(Element, Content);
				e.pet = pet;
				e.skillMessageBox = SkillMessageBox;

				e.BreakUp.OnClickAsObservable().Subscribe(_ =>
				{
					dispBreakup(e);
				}).AddTo(e.gameObject);
			}
			BreakupMessageBox.ButtonYes.OnClickAsObservable().Subscribe(_ =>
			{
				onBreakup();
			}).AddTo(gameObject);

			BreakupMessageBox.ButtonNo.OnClickAsObservable().Subscribe(_ =>
			{
				onCancel();
			}).AddTo(gameObject);
		}

		public void onBreakup()
		{
			if (currentElement != null)
			{
				FarmController.Instance.breakup(currentElement.pet);
				UnityEngine.Object.Destroy(currentElement.gameObject);
				BreakupMessageBox.gameObject.SetActive(false);
				// With the selection cleared, another yes click does nothing until dispBreakup
				// picks a new row.
				currentElement = null;
			}
		}

		public void onCancel()
		{
			// The selected row is kept; the next dispBreakup call overwrites it.
			BreakupMessageBox.gameObject.SetActive(false);
		}

		public void dispBreakup(GUIPetSelectElement element)
		{
			BreakupMessageBox.gameObject.SetActive(true);
			BreakupMessageBox.enableYesNo();
			currentElement = element;
		}
	}
}
