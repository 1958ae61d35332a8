/*
 * Lists an item's stats as pooled left/right text rows. updateItemInfo compares the item with what
 * is equipped, and updateForgeInfo previews one forge step. Both entry points first call dispose,
 * which returns the pooled rows and clears the orb text. They then append rows in a fixed order:
 * category, main stat, comparison, skills and forge count, with the material cost added for
 * forging. A single StringBuilder and the requiredMaterial array are reused by every helper, and
 * each helper clears the builder before writing to it.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	public class GUIItemInfoWindow : MonoBehaviour
	{
		[SerializeField] GUIItemInfo ItemInfo = default;
		[SerializeField] Transform Content = default;
		[SerializeField] Text OrbInfo = default;
		StringBuilder builder { get; } = new StringBuilder();
		/// <summary>
		/// The pool is created in Awake, and the null-conditional call in dispose lets it run
		/// before the pool exists.
		/// </summary>
		ObjectPool itemInfoPool { get; set; }

		private void Awake()
		{
			itemInfoPool = new ObjectPool(ItemInfo, Content);
		}

		public void dispose()
		{
			itemInfoPool?.disposeAll(false);
			OrbInfo.text = string.Empty;
		}

		/// <summary>
		/// Takes a row from the pool, places it under Content and sets both texts. When a detail
		/// window is given, the left text turns orange and the row is wired to open it. The right
		/// Text is returned so the caller can colour the value.
		/// </summary>
		Text addItemInformation(string textL, string textR, string skillInfo = null, GUIMessageBox itemDetailWindow = null)
		{
			GUIItemInfo info = itemInfoPool.request<GUIItemInfo>(null);
			info.transform.SetParent(Content);
			// SetParent keeps the world transform by default, which can leave a non-unit local
			// scale, so the scale is reset.
			info.transform.localScale = Vector3.one;
			info.TextLeft.text = textL;
			info.TextRight.text = textR;
			if (itemDetailWindow != null) info.TextLeft.color = ColorResource.orange;
			info.setupDetail(skillInfo, itemDetailWindow);
			return info.TextRight;
		}

		/// <summary>
		/// Adds two rows without a left label, one per hand, each comparing the item's attack with
		/// that hand's current attack.
		/// </summary>
		void updateWeaponInformation(int baseValue, int valueRight, int valueLeft)
		{
			GUIItemInfo info = itemInfoPool.request<GUIItemInfo>(null);
			info.transform.SetParent(Content);
			info.transform.localScale = Vector3.one;
			info.TextLeft.text = string.Empty;
			updateWeaponInfoText(info.TextRight, TextManager.getText(TextManager.Category.System, 41/*RIGHT*/), baseValue, valueRight);

			info = itemInfoPool.request<GUIItemInfo>(null);
			info.transform.SetParent(Content);
			info.transform.localScale = Vector3.one;
			info.TextLeft.text = string.Empty;
			updateWeaponInfoText(info.TextRight, TextManager.getText(TextManager.Category.System, 42/*LEFT*/), baseValue, valueLeft);
		}

		void updateWeaponInformationForge(int baseValue, int newValue)
		{
			GUIItemInfo info = itemInfoPool.request<GUIItemInfo>(null);
			info.transform.SetParent(Content);
			info.transform.localScale = Vector3.one;
			info.TextLeft.text = string.Empty;
			updateWeaponInfoText(info.TextRight, string.Empty, baseValue, newValue);
		}

		/// <summary>
		/// The difference shown is baseValue minus targetValue. For example, base 12 against 10
		/// gives "(↑2)" in cyan, equal values give "(---)" in white, and a lower base is shown in
		/// red.
		/// </summary>
		void updateWeaponInfoText(Text text, string hand, int baseValue, int targetValue)
		{
			builder.Clear();
			builder.Append(hand).Append('(');
			if (baseValue > targetValue)
			{
				builder.Append('↑').Append(baseValue - targetValue);
				text.color = Color.cyan;
			}
			else if (baseValue == targetValue)
			{
				builder.Append("---");
				text.color = Color.white;
			}
			else
			{
				builder.Append('↓').Append(baseValue - targetValue);
				text.color = Color.red;
			}
			builder.Append(')');
			text.text = builder.ToString();
		}

		/// <summary>
		/// Unlike the weapon rows, the item's own value comes first. For example, a percentage move
		/// speed of 5 against 3 gives "+5%(↑2)" in cyan, and a flat defence of 4 against 4 gives
		/// "4(---)" in white.
		/// </summary>
		void updateArmorInformation(int messageID, int baseValue, int targetValue, bool percentage = false)
		{
			builder.Clear();
			if (percentage)
			{
				if (baseValue >= 0) builder.Append('+');
				builder.Append(baseValue).Append("%(");
			}
			else
			{
				builder.Append(baseValue).Append('(');
			}

			Color color = Color.white;
			if (baseValue > targetValue)
			{
				builder.Append('↑').Append(baseValue - targetValue);
				color = Color.cyan;
			}
			else if (baseValue == targetValue)
			{
				builder.Append("---");
			}
			else
			{
				builder.Append('↓').Append(baseValue - targetValue);
				color = Color.red;
			}
			builder.Append(')');

			var text = addItemInformation(TextManager.getText(TextManager.Category.System, messageID), builder.ToString());
			if (text != null)
				text.color = color;
		}

		void addReinforcementInformation(EquipmentData data)
		{
			builder.Clear();
			// For example, a forgeCount of 2 gives "(2/5)".
			builder.Append('(').Append(data.forgeCount).Append('/').Append(5).Append(')');
			addItemInformation(TextManager.getText(TextManager.Category.System, 43/*REINFORCEMENT*/), builder.ToString());
		}

		void onSellAll()
		{

		}

		/// <summary>
		/// Adds a blank spacer row and a heading row, then one row per needed material, but only
		/// for equipment. Slots 1 to 3 of requiredMaterial map to Material1 onward and to Material
		/// text 34 onward. Slots with a zero cost are skipped. For example, if slot 2 needs 4 and
		/// the player holds 3, the row reads "(3/4)" in red.
		/// </summary>
		void updateRequiredMaterial(ItemData i)
		{
			addItemInformation(string.Empty, string.Empty);
			addItemInformation(TextManager.getText(TextManager.Category.System2, 41), string.Empty);
			var ie = (i as EquipmentData);
			if (ie == null)
			{
				return;
			}

			// requiredMaterial is passed to getForgePrice and read back in the loop below.
			MasterTable.getForgePrice(ie.baseLevel, ie.forgeCount, requiredMaterial);
			for (int current = 1; current < 4; ++current)
			{
				if (requiredMaterial[current] == 0)
				{
					continue;
				}

				var num = InventoryManager.inventory.getMaterialNum((Inventory.Material)(Inventory.Material.Material1 + (current - 1)));
				builder.Clear();
				builder.Append('(').Append(num.ToString()).Append('/').Append(requiredMaterial[current].ToString()).Append(')');
				var text = addItemInformation(TextManager.getText(TextManager.Category.Material, 34 + (current - 1)), builder.ToString());
				if (requiredMaterial[current] > num)
				{
					text.color = Color.red;
				}
				else
				{
					text.color = Color.white;
				}
			}
		}

		/// <summary>
		/// Previews the next forge step by showing the main stat as one higher than now. The change
		/// row for that stat therefore compares attack+1 (or defence+1) with the current value and
		/// reads "(↑1)" in cyan. For armor, the other stats are compared with themselves and show
		/// "---".
		/// </summary>
		public void updateForgeInfo(ItemData item, GUIMessageBox itemInfoWindow)
		{
			dispose();

			if (item == null) return;

			var inventory = manager.GameManager.inventory;
			switch (item.type)
			{
			case ItemData.ItemType.Weapon:
				{
					var weapon = item as WeaponData;
					addWeaponCategory(weapon);
					var attack = (int)weapon.attack;
					// Ring1 to Ring3 take label 38, the same label the armor rows use for magic
					// attack; other weapons use 35.
					if (weapon.category >= WeaponData.Category.Ring1 && weapon.category <= WeaponData.Category.Ring3)
						addItemInformation(TextManager.getText(TextManager.Category.System, 38), (attack + 1).ToString());
					else
						addItemInformation(TextManager.getText(TextManager.Category.System, 35), (attack + 1).ToString());
					updateWeaponInformationForge(attack + 1, attack);

					addWeaponSkillInfo(weapon, itemInfoWindow);
					addReinforcementInformation(weapon);
					updateRequiredMaterial(weapon);
				}
				break;

			case ItemData.ItemType.Armor:
			case ItemData.ItemType.Helm:
			case ItemData.ItemType.Boots:
				{
					var armor = item as ArmorData;
					addArmorCategory(armor);
					switch (item.type)
					{
					case ItemData.ItemType.Armor:
						var data = inventory.armor;
						break;

					case ItemData.ItemType.Helm:
						data = inventory.helm;
						break;

					case ItemData.ItemType.Boots:
						data = inventory.boots;
						break;
					}
					updateArmorInformation(36, armor.defence + 1, armor.defence);
					updateArmorInformation(35, armor.attack, armor.attack);
					updateArmorInformation(38, armor.magicAttack, armor.magicAttack);
					updateArmorInformation(39, armor.moveSpeed, armor.moveSpeed, true);
					addArmorSkillInfo(armor, itemInfoWindow);
					addReinforcementInformation(armor);
					updateRequiredMaterial(armor);
				}
				break;
			}
		}

		/// <summary>
		/// Treats skills as 32 bit flags. For each set bit k, it adds a "●" row with Item text
		/// 30+k, whose detail is that name plus ItemCommentary text 30+k. For example, a skills
		/// value of 5 sets bits 0 and 2, giving texts 30 and 32.
		/// </summary>
		void addWeaponSkillInfo(WeaponData w, GUIMessageBox itemDetailWindow)
		{
			var skills = w.skills;
			for (int skill = 0; skill < 32; ++skill)
			{
				var flag = 1 << skill;
				if (((int)skills & flag) == 0)
				{
					continue;
				}

				builder.Clear();
				var skillInfo = TextManager.getText(TextManager.Category.Item, 30 + skill);
				builder.Append("●").Append(skillInfo);
				addItemInformation(builder.ToString(), string.Empty, skillInfo + "\n" + TextManager.getText(TextManager.Category.ItemCommentary, 30 + skill), itemDetailWindow);
			}
		}

		/// <summary>
		/// Same flag walk as the weapon version, but the text ids start at 80.
		/// </summary>
		void addArmorSkillInfo(ArmorData w, GUIMessageBox itemInfoWindow)
		{
			var skills = w.skills;
			for (int skill = 0; skill < 32; ++skill)
			{
				var flag = 1 << skill;
				if (((int)skills & flag) == 0)
				{
					continue;
				}

				builder.Clear();
				var skillInfo = TextManager.getText(TextManager.Category.Item, 80 + skill);
				builder.Append("●").Append(skillInfo);
				addItemInformation(builder.ToString(), string.Empty, skillInfo + "\n" + TextManager.getText(TextManager.Category.ItemCommentary, 80 + skill), itemInfoWindow);
			}
		}

		void addWeaponCategory(WeaponData w)
		{
			addItemInformation(w.weaponName, string.Empty);
		}

		void addArmorCategory(ArmorData w)
		{
			// The label id is the item type's numeric value plus 12.
			addItemInformation(TextManager.getText(TextManager.Category.System, (int)w.type + 12), string.Empty);
		}

		public void updateItemInfo(ItemData item, GUIMessageBox itemDetailWindow)
		{
			dispose();

			if (item == null) return;
			var inventory = manager.GameManager.inventory;

			switch (item.type)
			{
			case ItemData.ItemType.Weapon:
				{
					var weapon = item as WeaponData;
					addWeaponCategory(weapon);
					var attack = (int)weapon.attack;
					if (weapon.category >= WeaponData.Category.Ring1 && weapon.category <= WeaponData.Category.Ring3)
						addItemInformation(TextManager.getText(TextManager.Category.System, 38), attack.ToString());
					else
						addItemInformation(TextManager.getText(TextManager.Category.System, 35), attack.ToString());
					// Index 0 is passed as the right-hand value and index 1 as the left, matching
					// the parameter order of updateWeaponInformation.
					updateWeaponInformation(attack, (int)inventory.getWeaponAttack(0), (int)inventory.getWeaponAttack(1));
					addWeaponSkillInfo(weapon, itemDetailWindow);
					addReinforcementInformation(weapon);
				}
				break;

			case ItemData.ItemType.Armor:
			case ItemData.ItemType.Helm:
			case ItemData.ItemType.Boots:
				{
					var armor = item as ArmorData;
					addArmorCategory(armor);
					ArmorData data = null;
					switch (item.type)
					{
					case ItemData.ItemType.Armor:
						data = inventory.armor;
						break;

					case ItemData.ItemType.Helm:
						data = inventory.helm;
						break;

					case ItemData.ItemType.Boots:
						data = inventory.boots;
						break;
					}
					// An empty slot is compared against 0, so any positive stat appears as a gain.
					// For example, defence 7 with nothing equipped gives "7(↑7)" in cyan.
					updateArmorInformation(36, armor.defence, data != null ? data.defence : 0);
					updateArmorInformation(35, armor.attack, data != null ? data.attack : 0);
					updateArmorInformation(38, armor.magicAttack, data != null ? data.magicAttack : 0);
					updateArmorInformation(39, armor.moveSpeed, data != null ? data.moveSpeed : 0, true);
					addArmorSkillInfo(armor, itemDetailWindow);
					addReinforcementInformation(armor);
				}
				break;

			case ItemData.ItemType.Accessory:
				{
					var accessory = item as AccessoryData;
					addItemInformation(TextManager.getText(TextManager.Category.Item, (int)accessory.accessory + 3), string.Empty);
					// The "[x]" marker in the commentary text is replaced by the table's parameter
					// for this accessory at its raw rarity, and the orb text object is then shown.
					OrbInfo.text = TextManager.getText(TextManager.Category.ItemCommentary, (int)accessory.accessory + 3).Replace("[x]", manager.GameManager.table.getAccessoryParameter(accessory.accessory, accessory.rarityRaw).ToString());
					OrbInfo.gameObject.SetActive(true);
				}
				break;
			}
		}

		/// <summary>
		/// Four slots are reused across calls, and this class reads only slots 1 to 3.
		/// </summary>
		private int[] requiredMaterial = new int[4];
	}
}
