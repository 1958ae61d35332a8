/*
 * Each frame, scans every ButtonInteractable and picks the nearest available one within its range.
 * It exposes that object as selected and triggers it when submit is pressed. Nothing is selected
 * while there is no player or while a BaseManager in the scene is paused. One GUI label mirrors
 * the selection and is rebuilt only when the selection changes.
 */
using UnityEngine;
using app.gui;
using app.manager;

namespace app
{
    // プレイヤーの一番近くにあるButtonInteractableを選び、決定ボタンで反応させる
    // シーンにGUIInteractableManagerがあれば、選んだものの名前のボタンも出す(押すと反応する)
    public class ButtonInteractableManager : Singleton<ButtonInteractableManager>
    {
        //反応できるものが近くにある(攻撃ボタンが決定ボタンになる)
        public bool isInteractable { get; set; }

        public ButtonInteractable selected { get; private set; }

        GUIInteractable label { get; set; }
        ButtonInteractable labelled { get; set; }

        void Update()
        {
            selected = null;
            var player = GameManager.player;
            var baseManager = FindObjectOfType<BaseManager>();
            if (player != null && (baseManager == null || !baseManager.isPaused))
            {
                Vector3 p = player.transform.position;
                float min = float.MaxValue;
                foreach (var b in FindObjectsOfType<ButtonInteractable>())
                {
                    if (!b.isInteractable()) continue;
                    Vector3 d = b.transform.position - p;
                    // Only x and y count, and comparing squares avoids a square root. Example: an
                    // offset of (1,1) gives 2, which is inside a range of 1.5 (squared 2.25).
                    float sq = d.x * d.x + d.y * d.y;
                    // The strict < keeps the first object found when two are equally close.
                    if (sq <= b.range * b.range && sq < min)
                    {
                        min = sq;
                        selected = b;
                    }
                }
            }
            isInteractable = selected != null;
            updateLabel();

            if (selected != null && AppInput.Instance != null && AppInput.Instance.isSubmit)
            {
                selected.interact();
            }
        }

        void updateLabel()
        {
            // Returning early while the selection is unchanged keeps the same label alive instead
            // of recreating it every frame.
            if (labelled == selected) return;
            labelled = selected;
            if (label != null)
            {
                Destroy(label.gameObject);
                label = null;
            }
            var guiManager = FindObjectOfType<GUIInteractableManager>();
            if (selected == null || guiManager == null) return;
            label = guiManager.getInteractable();
            var owner = selected.transform.parent != null ? selected.transform.parent.name : selected.name;
            // Typed objects show their enum name. None shows the parent's name, or the object's
            // own name when it has no parent.
            label.text = selected.type != ButtonInteractable.IntaractableType.None ? selected.type.ToString() : owner;
            label.hideSubText();
            var target = selected;
            // The listener calls interact on the object that was selected when the label was made.
            // The label is destroyed as soon as the selection changes.
            label.Button.onClick.AddListener(target.interact);
        }
    }
}
