/*
 * Drives a staged tutorial scene. Each frame, Update sets which on-screen buttons are visible from
 * the disp flags, then calls the step method held in currentProgress. Each setupProgressN places a
 * pointer graphic, starts a looping DOTween sequence, spawns or prepares what the step needs, and
 * installs updateProgressN. That update method polls player state; once its goal is met, it clears
 * currentProgress and schedules the next setup with a UniRx timer. From the pause-button step
 * onward, button clicks advance the steps instead of polling. Every timer and click subscription
 * is bound to this GameObject through AddTo.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using app.manager;
using app.gui;

namespace app {

	/// <summary>
	/// チュートリアル
	/// </summary>
	public class GUITutorial : MonoBehaviour {

		/// <summary>
		/// Update only shows or hides these buttons and icons, driven by the disp flags; X, Y and
		/// Map are always hidden.
		/// </summary>
		[SerializeField] private GUICustomButton ButtonA;
		[SerializeField] private GUICustomButton ButtonB;
		[SerializeField] private GUICustomButton ButtonX;
		[SerializeField] private GUICustomButton ButtonY;
		[SerializeField] private GameObject ButtonAIcon;
		[SerializeField] private GameObject ButtonBIcon;
		[SerializeField] private GameObject ButtonXIcon;
		[SerializeField] private GameObject ButtonYIcon;
		[SerializeField] private Button ButtonPortion;
		[SerializeField] private Button ButtonGuard;
		/// <summary>
		/// ButtonGuardB and its icon replace ButtonGuard when the CustomGuard configuration flag is
		/// set; Update picks one of the two.
		/// </summary>
		[SerializeField] private Button ButtonGuardB;
		[SerializeField] private GameObject ButtonGuardBIcon;
		[SerializeField] private Button ButtonMap;
		[SerializeField] private Button ButtonPause;
		[SerializeField] private GameObject Slime;
		/// <summary>
		/// Pointer graphics. Finger serves the movement and circle-guard steps, FingerButtonA/B the
		/// attack and guard buttons, FingerHP, FingerMP and FingerPortion the gauge and portion
		/// steps, and setupFinger reuses FingerPause for every click-driven step.
		/// </summary>
		[SerializeField] private Transform Finger;
		[SerializeField] private Transform FingerHP;
		[SerializeField] private Transform FingerMP;
		[SerializeField] private Transform FingerButtonA;
		[SerializeField] private Transform FingerButtonB;
		[SerializeField] private Transform FingerPortion;
		[SerializeField] private Transform Circle;
		[SerializeField] private Transform FingerPause;
		[SerializeField] private Transform HPGauge;
		[SerializeField] private Transform MPGauge;
		[SerializeField] private Text TutorialText;
		[SerializeField] private Image TutorialTextBG;
		/// <summary>
		/// InventoryButtons and EquipmentButtons are set in the Inspector. EquipmentButtons is a
		/// separate array from the equipmentButtons property, which is collected at runtime from
		/// EquipmentParent's children.
		/// </summary>
		[SerializeField] private Button[] InventoryButtons;
		[SerializeField] private Button[] EquipmentButtons;
		[SerializeField] private Transform EquipmentParent;

		/// <summary>
		/// Update calls this routine every frame. It is null between steps, so nothing polls while
		/// a timer is pending or a click is awaited.
		/// </summary>
		System.Action currentProgress { get; set; }
		/// <summary>
		/// Running pointer animations. Kill(false) stops one without jumping it to its end state.
		/// </summary>
		Sequence sequence0 { get; set; }
		Sequence sequence1 { get; set; }
		/// <summary>
		/// Used only by the movement step; restDistance starts at 300 and shrinks by the distance
		/// moved since oldPosition each frame.
		/// </summary>
		Vector3 oldPosition { get; set; }
		float restDistance { get; set; }
		/// <summary>
		/// Update reads these flags every frame. Steps must change the flags rather than call
		/// SetActive on the buttons, because Update would overwrite a direct change on the next
		/// frame.
		/// </summary>
		bool dispAttackButton { get; set; }
		bool dispPortionButton { get; set; }
		bool dispPauseButton { get; set; }
		bool dispGuardButton { get; set; }
		Button[] equipmentButtons { get; set; }
		GameObject slimeInstance { get; set; }
		/// <summary>
		/// Reads GameManager.player on every access, so it reflects the current player at that
		/// moment.
		/// </summary>
		Player player { get { return GameManager.player; } }


		/// <summary>
		/// Hides these pointers before the first frame so none appears before its step begins.
		/// </summary>
		void Awake() {
			Finger.gameObject.SetActive(false);
			Circle.gameObject.SetActive(false);
			FingerButtonA.gameObject.SetActive(false);
			FingerButtonB.gameObject.SetActive(false);
		}

		/// <summary>
		/// Replaces user and skill data with new instances, reloads the inventory, sets skill mp to
		/// 2, starts the step chain and puts the player at the origin.
		/// </summary>
		void Start() {

			SystemManager.Instance.userData = new UserData();

			InventoryManager.Instance.reloadInventory();


			SystemManager.Instance.skillData = new SkillData();
			SystemManager.Instance.skillData.applySkillPower();
			SystemManager.Instance.skillData.mp = 2;

			// setupProgressA only starts a timer, so the first visible tutorial change comes three
			// seconds later.
			setupProgressA();

			player.transform.position = new Vector3(0, 0, 0);
		}

		/// <summary>
		/// Hides the text panel and waits 3 seconds before setupProgressB; currentProgress stays
		/// null in the meantime.
		/// </summary>
		void setupProgressA() {
			TutorialTextBG.gameObject.SetActive(false);

			// 3秒後
			Observable
				.Timer(System.TimeSpan.FromSeconds(3))
				.Subscribe(_ => {
					setupProgressB();
				})
				.AddTo(gameObject);
		}

		/// <summary>
		/// Shows the panel with the button message, then starts the movement step after 5 more
		/// seconds.
		/// </summary>
		void setupProgressB() {
			TutorialTextBG.gameObject.SetActive(true);
			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailButton);

			// 5秒後
			Observable
				.Timer(System.TimeSpan.FromSeconds(5))
				.Subscribe(_ => {
					setupProgress0();
				})
				.AddTo(gameObject);
		}

		void Update() {

			// Visibility is reapplied every frame, so a flag change shows up on the next Update.
			ButtonA.gameObject.SetActive(dispAttackButton);
			ButtonAIcon.gameObject.SetActive(dispAttackButton);
			ButtonB.gameObject.SetActive(dispAttackButton);
			ButtonBIcon.gameObject.SetActive(dispAttackButton);
			ButtonX.gameObject.SetActive(false);
			ButtonXIcon.gameObject.SetActive(false);
			ButtonY.gameObject.SetActive(false);
			ButtonYIcon.gameObject.SetActive(false);
			ButtonMap.gameObject.SetActive(false);
			ButtonPause.gameObject.SetActive(dispPauseButton);
			ButtonPortion.gameObject.SetActive(dispPortionButton);
			// A guard button appears only when the step flag and the ButtonGuard configuration
			// flag are both on. ButtonGuard needs CustomGuard off, while ButtonGuardB and its icon
			// need it on, so at most one guard button is ever shown.
			ButtonGuard.gameObject.SetActive(dispGuardButton
				&& SystemManager.Instance.configuration.isFlag(Configuration.Flag.ButtonGuard)
				&& !SystemManager.Instance.configuration.isFlag(Configuration.Flag.CustomGuard)
			);
			ButtonGuardB.gameObject.SetActive(dispGuardButton
				&& SystemManager.Instance.configuration.isFlag(Configuration.Flag.ButtonGuard)
				&& SystemManager.Instance.configuration.isFlag(Configuration.Flag.CustomGuard)
			);
			ButtonGuardBIcon.SetActive(dispGuardButton
				&& SystemManager.Instance.configuration.isFlag(Configuration.Flag.ButtonGuard)
				&& SystemManager.Instance.configuration.isFlag(Configuration.Flag.CustomGuard)
			);


			// Runs after the visibility pass. A step that sets currentProgress to null during this
			// call is not polled from the next frame on.
			currentProgress?.Invoke();
		}

		/// <summary>
		/// Subtracts the straight-line distance moved since the previous frame from restDistance.
		/// Example: moving 4 units per frame starting from 300 leaves 296 after one frame and
		/// reaches 0 after 75 frames.
		/// </summary>
		void updateProgress0() {
			var newPosition = player.position;
			var distance = newPosition - oldPosition;
			// Refreshing oldPosition every frame makes the distance per-frame rather than measured
			// from the starting point.
			oldPosition = player.position;


			restDistance -= distance.magnitude;
			if (restDistance <= 0) {

				// Clearing currentProgress first keeps this branch from running again next frame
				// and starting a second timer.
				currentProgress = null;

				// 5秒後
				Observable
					.Timer(System.TimeSpan.FromSeconds(5))
					.Subscribe(_ => {
						setupProgress1();
					})
					.AddTo(gameObject);


				Finger.gameObject.SetActive(false);

				TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailFinishProgress0);

				// Stops the looping finger animation; Finger itself was hidden just above.
				sequence0?.Kill(false);

			} else {
				var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress0);
				// The remaining distance replaces [x], cut to an int toward zero; for example,
				// 123.8 shows as 123.
				text = text.Replace("[x]", ((int)restDistance).ToString());
				TutorialText.text = text;
			}
		}

		/// <summary>
		/// The finger snaps to (-155,-55), waits an interval of 10, then eases to (-58,-55) with
		/// duration 80, and loops until killed.
		/// </summary>
		void setupProgress0() {
			sequence0?.Kill(false);

			Finger.gameObject.SetActive(true);
			sequence0 = DOTween.Sequence()
				.Append(Finger.DOLocalMove(new Vector3(-155, -55), 0.0f))
				.AppendInterval(10.0f)
				.Append(Finger.DOLocalMove(new Vector3(-58, -55), 80f).SetEase(Ease.OutSine))
				.SetLoops(-1);

			currentProgress = updateProgress0;

			// The baseline is taken here. Otherwise the first updateProgress0 frame would measure
			// from whatever oldPosition last held, which starts as zero.
			oldPosition = player.position;
			restDistance = 300;
		}

		/// <summary>
		/// Waits for the spawned slime to be gone. Unity's overloaded null check also treats a
		/// destroyed GameObject as null, so the step completes once the enemy is destroyed.
		/// </summary>
		void updateProgress1() {

			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress1);
			TutorialText.text = text;


			if (slimeInstance == null) {

				currentProgress = null;

				// 5秒後
				Observable
					.Timer(System.TimeSpan.FromSeconds(5))
					.Subscribe(_ => {
						// guardType 0 selects the circle-based guard step; any other value selects
						// the button-based one.
						if (SystemManager.Instance.configuration.guardType == 0) {
							setupProgress2();
						} else {
							setupProgress2_button();
						}
					})
					.AddTo(gameObject);

				FingerButtonA.gameObject.SetActive(false);
				FingerButtonB.gameObject.SetActive(false);

				TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailFinishProgress0);
			}
		}

		/// <summary>
		/// Re-parents both pointers onto the attack icons so their local (0,60) offset follows the
		/// icons. It then enables the attack buttons and bobs each pointer between y 60 and 75 with
		/// duration 20 per leg.
		/// </summary>
		void setupProgress1() {
			FingerButtonA.gameObject.SetActive(true);
			FingerButtonB.gameObject.SetActive(true);
			FingerButtonA.gameObject.transform.SetParent(ButtonAIcon.transform);
			FingerButtonB.gameObject.transform.SetParent(ButtonBIcon.transform);
			dispAttackButton = true;
			FingerButtonA.gameObject.transform.localPosition = new Vector3(0, 60, 0);
			FingerButtonB.gameObject.transform.localPosition = new Vector3(0, 60, 0);

			sequence0 = DOTween.Sequence()
				.Append(FingerButtonA.DOLocalMoveY(75, 20f).SetEase(Ease.OutSine))
				.Append(FingerButtonA.DOLocalMoveY(60, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);

			sequence1 = DOTween.Sequence()
				.Append(FingerButtonB.DOLocalMoveY(75, 20f).SetEase(Ease.OutSine))
				.Append(FingerButtonB.DOLocalMoveY(60, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);

			currentProgress = updateProgress1;


			// The slime spawns at (0,54) under GameManager.temp; updateProgress1 waits for its
			// destruction.
			slimeInstance = Object.Instantiate(Slime, GameManager.temp);
			slimeInstance.gameObject.transform.position = new Vector3(0, 54, 0);
		}

		/// <summary>
		/// The text shows 3 minus player.guardCount, so a count of 1 displays 2. The step ends once
		/// the count reaches 3 or more.
		/// </summary>
		void updateProgress2_button() {

			var buttonGuardCount = player.guardCount;
			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress3);
			text = text.Replace("[x]", (3 - buttonGuardCount).ToString());
			TutorialText.text = text;

			if (buttonGuardCount >= 3) {

				currentProgress = null;

				// 5秒後
				Observable
					.Timer(System.TimeSpan.FromSeconds(5))
					.Subscribe(_ => {
						setupProgress3();
					})
					.AddTo(gameObject);


				FingerButtonA.gameObject.SetActive(false);

				sequence0?.Kill(false);
				// Hides the guard button again; setupProgress2_button already turned the attack
				// buttons off.
				dispGuardButton = false;

				TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailFinishProgress0);
			}
		}

		/// <summary>
		/// Button variant of the guard step. It swaps the attack buttons for the guard button,
		/// spawns a fresh slime and sets player mp to 100.
		/// </summary>
		void setupProgress2_button() {
			sequence0?.Kill(false);
			sequence1?.Kill(false);

			dispAttackButton = false;
			dispGuardButton = true;

			currentProgress = updateProgress2_button;


			FingerButtonA.gameObject.SetActive(true);
			// This must match Update's choice: without CustomGuard ButtonGuard is shown, with it
			// ButtonGuardB and its icon, so the pointer is parented to whichever one is visible.
			if (!SystemManager.Instance.configuration.isFlag(Configuration.Flag.CustomGuard)) {
				FingerButtonA.gameObject.transform.SetParent(ButtonGuard.transform);
			} else {
				FingerButtonA.gameObject.transform.SetParent(ButtonGuardBIcon.transform);
			}
			FingerButtonA.gameObject.transform.localPosition = new Vector3(0, 60, 0);

			sequence0 = DOTween.Sequence()
				.Append(FingerButtonA.DOLocalMoveY(75, 20f).SetEase(Ease.OutSine))
				.Append(FingerButtonA.DOLocalMoveY(60, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);


			slimeInstance = Object.Instantiate(Slime, GameManager.temp);
			slimeInstance.transform.position = new Vector3(0, 54, 0);

			player.mp = 100;
		}

		/// <summary>
		/// Same three-guard count as the button variant, but it uses the tutorailProgress2 message
		/// and hides Finger and Circle on completion.
		/// </summary>
		void updateProgress2() {

			var buttonGuardCount = player.guardCount;
			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress2);
			text = text.Replace("[x]", (3 - buttonGuardCount).ToString());
			TutorialText.text = text;

			if (buttonGuardCount >= 3) {

				currentProgress = null;

				// 5秒後
				Observable
					.Timer(System.TimeSpan.FromSeconds(5))
					.Subscribe(_ => {
						setupProgress3();
					})
					.AddTo(gameObject);

				Finger.gameObject.SetActive(false);
				Circle.gameObject.SetActive(false);

				TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailFinishProgress0);
			}
		}

		/// <summary>
		/// Circle variant. The circle scales from 0 to 1 with duration 60, then pauses for 10,
		/// looping. Finger is placed by anchoredPosition (76,58) instead of being re-parented.
		/// </summary>
		void setupProgress2() {
			sequence0?.Kill(false);
			sequence1?.Kill(false);

			Finger.gameObject.SetActive(true);
			Circle.gameObject.SetActive(true);

			dispAttackButton = false;
			Finger.GetComponent<RectTransform>().anchoredPosition = new Vector2(76, 58);

			sequence0 = DOTween.Sequence()
				.Append(Circle.DOScale(0, 0))
				.Append(Circle.DOScale(1, 60f).SetEase(Ease.OutSine))
				.AppendInterval(10.0f)
				.SetLoops(-1);

			currentProgress = updateProgress2;


			slimeInstance = Object.Instantiate(Slime, GameManager.temp);
			slimeInstance.transform.position = new Vector3(0, 54, 0);

			player.mp = 100;
		}

		/// <summary>
		/// Only refreshes the message. The timer started in setupProgress3 advances this step, not
		/// this method.
		/// </summary>
		void updateProgress3() {


			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress4);
			TutorialText.text = text;
		}

		/// <summary>
		/// Removes the practice slime and points FingerMP at the MP gauge, bobbing between x 120
		/// and 135. After 5 seconds it moves on whatever the player does.
		/// </summary>
		void setupProgress3() {

			currentProgress = updateProgress3;


			Destroy(slimeInstance);

			FingerMP.gameObject.SetActive(true);
			FingerMP.gameObject.transform.SetParent(MPGauge.transform);
			FingerMP.gameObject.transform.localPosition = new Vector3(120, -10, 0);

			sequence0?.Kill(false);
			sequence0 = DOTween.Sequence()
				.Append(FingerMP.DOLocalMoveX(135, 20f).SetEase(Ease.OutSine))
				.Append(FingerMP.DOLocalMoveX(120, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);


			// 5秒後
			Observable
				.Timer(System.TimeSpan.FromSeconds(5))
				.Subscribe(_ => {
					setupProgress4();
				})
				.AddTo(gameObject);


			Finger.gameObject.SetActive(false);
		}

		/// <summary>
		/// Completes once player.portionNum is exactly 0.
		/// </summary>
		void updateProgress4() {

			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress5);
			TutorialText.text = text;

			if (player.portionNum == 0) {

				FingerHP.gameObject.SetActive(false);
				FingerPortion.gameObject.SetActive(false);

				currentProgress = null;

				// 5秒後
				Observable
					.Timer(System.TimeSpan.FromSeconds(5))
					.Subscribe(_ => {
						setupProgress5();
					})
					.AddTo(gameObject);

				TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailFinishProgress0);

				// These calls have no null check because setupProgress4 assigns both sequences
				// before installing this method.
				sequence0.Kill(false);
				sequence1.Kill(false);
			}
		}

		/// <summary>
		/// Swaps the MP pointer for HP and portion pointers, sets the portion count to 1, shows the
		/// portion button, and sets HP to half of maxHP cut to an int; for example, maxHP 15 gives
		/// 7.
		/// </summary>
		void setupProgress4() {
			FingerMP.gameObject.SetActive(false);

			FingerHP.gameObject.SetActive(true);
			FingerHP.gameObject.transform.SetParent(HPGauge.transform);
			FingerHP.gameObject.transform.localPosition = new Vector3(150, -10, 0);

			FingerPortion.gameObject.SetActive(true);
			FingerPortion.gameObject.transform.SetParent(ButtonPortion.transform);
			FingerPortion.gameObject.transform.localPosition = new Vector3(-60, 0, 0);

			sequence0?.Kill(false);
			sequence0 = DOTween.Sequence()
				.Append(FingerHP.DOLocalMoveX(165, 20f).SetEase(Ease.OutSine))
				.Append(FingerHP.DOLocalMoveX(150, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);

			sequence1 = DOTween.Sequence()
				.Append(FingerPortion.DOLocalMoveX(-75, 20f).SetEase(Ease.OutSine))
				.Append(FingerPortion.DOLocalMoveX(-60, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);

			currentProgress = updateProgress4;

			dispPortionButton = true;
			player.inventory.portionCount = 1;

			player.parameter.hp = (int)(player.maxHP * 0.5f);
		}

		void updateProgress5() {

			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailProgress6);
			TutorialText.text = text;
		}

		/// <summary>
		/// Installs a message-only update and moves to setupProgress6 after 5 seconds without
		/// waiting for input.
		/// </summary>
		void setupProgress5() {

			// 5秒後
			Observable
				.Timer(System.TimeSpan.FromSeconds(5))
				.Subscribe(_ => {
					setupProgress6();
				})
				.AddTo(gameObject);

			currentProgress = updateProgress5;
		}

		void updateProgress6() {

			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialGetItem);
			TutorialText.text = text;

			// Counts every item in player.inventory.items, including any that dropItems did not
			// create.
			if (player.inventory.items.Count >= 3) {

				currentProgress = null;

				// Unlike earlier steps, the next setup runs immediately instead of after a timer.
				setupProgress7();
			}
		}

		/// <summary>
		/// Shows the pickup message at once and drops the items 3 seconds later.
		/// </summary>
		void setupProgress6() {

			currentProgress = updateProgress6;


			Observable
				.Timer(System.TimeSpan.FromSeconds(3))
				.Subscribe(_ => {
					dropItems();
				})
				.AddTo(gameObject);
		}

		/// <summary>
		/// Drops a bow with attack 6 and a common middle-category armor with defence 1, both at the
		/// world origin with PickupMode.None.
		/// </summary>
		void dropItems() {

			var dropWeapon = new DropItemData();
			dropWeapon.item = new WeaponData();
			(dropWeapon.item as WeaponData).category = WeaponData.Category.Bow;
			(dropWeapon.item as WeaponData).attack = 6;
			dropWeapon.drop(Vector3.zero, DropItem.PickupMode.None);

			var dropArmor = new DropItemData();
			dropArmor.item = new ArmorData(ItemData.ItemType.Armor, ItemData.Rarity.Common, ArmorData.Category.Middle);
			(dropArmor.item as ArmorData).defence = 1;
			dropArmor.drop(Vector3.zero, DropItem.PickupMode.None);
		}

		void updateProgress7() {
			var text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialButtonMenu);
			TutorialText.text = text;
		}

		/// <summary>
		/// Runs on the pause-button click. It hides the pause button and its pointer, then starts
		/// the equipment walkthrough, which clicks drive rather than currentProgress.
		/// </summary>
		void finishProgress7() {

			dispPauseButton = false;
			FingerPause.gameObject.SetActive(false);
			currentProgress = null;
			setupProgress8();
		}

		/// <summary>
		/// Shows the pause button, points at it, and advances when it is clicked.
		/// </summary>
		void setupProgress7() {

			dispPauseButton = true;

			setupFinger(ButtonPause.transform);

			ButtonPause
				.OnClickAsObservable()
				.Subscribe(_ => {
					finishProgress7();
				})
				.AddTo(gameObject);


			currentProgress = updateProgress7;
		}

		/// <summary>
		/// Hides every inventory button and disables every equipment button in both arrays, then
		/// leaves only equipmentButtons[1] clickable.
		/// </summary>
		void setupProgress8() {
			TutorialTextBG.color = Color.white;

			foreach (var item in InventoryButtons) {
				item.gameObject.SetActive(false);
			}

			foreach (var item in EquipmentButtons) {
				item.interactable = false;
			}

			// GetComponentsInChildren returns buttons in hierarchy order, so indices 1 and 2
			// follow sibling order under EquipmentParent.
			equipmentButtons = EquipmentParent.GetComponentsInChildren<Button>();

			foreach (var item in equipmentButtons) {
				item.interactable = false;
			}

			// If index 1 holds the armor, re-parenting moves that button to the last sibling, and
			// entries 1 and 2 are swapped to match. With three buttons, index 1 is then the other
			// item and index 2 the armor, in both the array and the visible order.
			if (equipmentButtons[1].GetComponent<GuiItem>().data.type == ItemData.ItemType.Armor) {
				equipmentButtons[1].transform.SetParent(null);
				equipmentButtons[1].transform.SetParent(EquipmentParent);

				var temp = equipmentButtons[2];
				equipmentButtons[2] = equipmentButtons[1];
				equipmentButtons[1] = temp;
			}

			equipmentButtons[1].interactable = true;

			equipmentButtons[1]
				.OnClickAsObservable()
				.Subscribe(_ => {
					setupProgress9();
				})
				.AddTo(gameObject);

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialEquipment);

			setupFinger(equipmentButtons[1].transform);
		}

		/// <summary>
		/// Moves FingerPause under the target, resets its offset to (10,-50) and its scale to 1,
		/// and bobs it between y -50 and -65. The scale reset is needed because re-parenting keeps
		/// world scale, which changes localScale.
		/// </summary>
		void setupFinger(Transform parent) {
			sequence0?.Kill(false);
			FingerPause.gameObject.SetActive(true);
			FingerPause.gameObject.transform.SetParent(parent);
			FingerPause.gameObject.transform.localPosition = new Vector3(10, -50, 0);
			FingerPause.transform.localScale = Vector3.one;

			// UI siblings later in the list draw on top, so this keeps the target and its pointer
			// above neighbouring elements.
			parent.SetAsLastSibling();

			sequence0 = DOTween.Sequence()
				.Append(FingerPause.DOLocalMoveY(-65, 20f).SetEase(Ease.OutSine))
				.Append(FingerPause.DOLocalMoveY(-50, 20f).SetEase(Ease.OutSine))
				.SetLoops(-1);
		}

		/// <summary>
		/// Disables the item button just clicked and enables the Inspector slot
		/// EquipmentButtons[1]. The two arrays differ only in the capital E.
		/// </summary>
		void setupProgress9() {

			equipmentButtons[1].interactable = false;
			EquipmentButtons[1].interactable = true;

			EquipmentButtons[1]
				.OnClickAsObservable()
				.Subscribe(_ => {
					setupProgress10();
				})
				.AddTo(gameObject);

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialEquipment2);

			setupFinger(EquipmentButtons[1].transform);
		}

		/// <summary>
		/// Same pattern for the second pair: the runtime item at equipmentButtons[2], then slot
		/// EquipmentButtons[2] in setupProgress11.
		/// </summary>
		void setupProgress10() {

			equipmentButtons[2].interactable = true;

			equipmentButtons[2]
				.OnClickAsObservable()
				.Subscribe(_ => {
					setupProgress11();
				})
				.AddTo(gameObject);

			EquipmentButtons[1].interactable = false;

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialEquipment3);

			setupFinger(equipmentButtons[2].transform);
		}

		void setupProgress11() {

			equipmentButtons[2].interactable = false;
			EquipmentButtons[2].interactable = true;

			EquipmentButtons[2]
				.OnClickAsObservable()
				.Subscribe(_ => {
					setupProgress12();
				})
				.AddTo(gameObject);

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialEquipment4);

			setupFinger(EquipmentButtons[2].transform);
		}

		/// <summary>
		/// Shows only the first inventory button again and advances when it is clicked.
		/// </summary>
		void setupProgress12() {

			EquipmentButtons[2].interactable = false;
			InventoryButtons[0].gameObject.SetActive(true);

			InventoryButtons[0]
				.OnClickAsObservable()
				.Subscribe(_ => {
					setupProgress13();
				})
				.AddTo(gameObject);

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorialEquipment5);

			setupFinger(InventoryButtons[0].transform);
		}

		/// <summary>
		/// Sets the panel background to half alpha after the white used since setupProgress8, then
		/// starts two closing messages of 5 seconds each.
		/// </summary>
		void setupProgress13() {

			TutorialTextBG.color = new Color(1, 1, 1, 0.5f);

			FingerPause.gameObject.SetActive(false);

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailLastMessage1);


			// 5秒後
			Observable
				.Timer(System.TimeSpan.FromSeconds(5))
				.Subscribe(_ => {
					setupProgress14();
				})
				.AddTo(gameObject);
		}

		void setupProgress14() {

			FingerPause.gameObject.SetActive(false);

			TutorialText.text = TextManager.getText(TextManager.Category.Message, TextMessage.tutorailLastMessage2);


			// 5秒後
			Observable
				.Timer(System.TimeSpan.FromSeconds(5))
				.Subscribe(_ => {
					setupProgress15();
				})
				.AddTo(gameObject);
		}

		/// <summary>
		/// Final setup. It hides the text panel, turns on the attack, portion and guard buttons,
		/// sets mp to 100, adds a portion, and spawns three slimes, of which only the one at (0,54)
		/// has hasKey set. No currentProgress is installed, so the tutorial polls nothing after
		/// this.
		/// </summary>
		void setupProgress15() {

			TutorialTextBG.gameObject.SetActive(false);

			dispAttackButton = true;
			dispPortionButton = true;
			dispGuardButton = true;

			player.mp = 100;

			player.addPortion(false);

			var enemy0 = Object.Instantiate(Slime, GameManager.temp);
			enemy0.GetComponent<Enemy>().hasKey = true;
			enemy0.transform.position = new Vector3(0, 54, 0);

			var enemy1 = Object.Instantiate(Slime, GameManager.temp);
			enemy1.transform.position = new Vector3(-85, -40, 0);

			var enemy2 = Object.Instantiate(Slime, GameManager.temp);
			enemy2.transform.position = new Vector3(+85, -40, 0);
		}
	}
}
