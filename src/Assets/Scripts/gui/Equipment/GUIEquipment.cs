/*
 * Holds the inspector-set data for one equipment slot: its id, its owning GuiInventory, its icon
 * and text, its weapon or armor category, and the ItemData placed in it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using DG.Tweening;

namespace app.gui
{
    public class GUIEquipment : MonoBehaviour
    {
        public enum Category
        {
            Weapon, Armor
        }

        [SerializeField]
        public int SlotID;

        [SerializeField]
        public GuiInventory Manager;

        [SerializeField]
        public Image Icon;

        [SerializeField]
        public Text WepText;

        [SerializeField]
        public Category EquipmentCategory;

        public ItemData weapon { get; set; }
    }
}
