using UnityEngine;
using app.manager;

namespace app
{
    // プレイヤーの一番近くにあるButtonInteractableを選び、決定ボタンで反応させる
    public class ButtonInteractableManager : Singleton<ButtonInteractableManager>
    {
        //反応できるものが近くにある(攻撃ボタンが決定ボタンになる)
        public bool isInteractable { get; set; }

        public ButtonInteractable selected { get; private set; }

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
                    if (b.disabled) continue;
                    Vector3 d = b.transform.position - p;
                    float sq = d.x * d.x + d.y * d.y;
                    if (sq <= b.range * b.range && sq < min)
                    {
                        min = sq;
                        selected = b;
                    }
                }
            }
            isInteractable = selected != null;

            if (selected != null && AppInput.Instance != null && AppInput.Instance.isSubmit)
            {
                selected.interact();
            }
        }
    }
}
