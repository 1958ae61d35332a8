/*
 * A Button that fires on press instead of on click and reports the held state for one of four
 * inputs to AppInput. Start binds checkButton to the AppInput setter for ButtonType. On press it
 * sends true only while AutoAttack is set; release sends false, and so does disabling or
 * destroying the button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace app
{
    public class GUICustomButton : Button
    {
        public enum Type
        {
            AttackA,
            AttackB,
            ArtsA,
            ArtsB,
            None
        }

        [SerializeField]
        Type ButtonType = Type.None;

        System.Action<bool> checkButton
        {
            get;
            set;
        } = null;

        protected override void Start()
        {
            base.Start();
            if (AppInput.Instance != null)
            {
                switch (ButtonType)
                {
                    // None leaves checkButton null, so pointer events then only fire onClick.
                    default: return;
                    case Type.AttackA: checkButton = Singleton<AppInput>.Instance.setAttackA; return;
                    case Type.AttackB: checkButton = Singleton<AppInput>.Instance.setAttackB; return;
                    case Type.ArtsA: checkButton = Singleton<AppInput>.Instance.setArtsA; return;
                    case Type.ArtsB: checkButton = Singleton<AppInput>.Instance.setArtsB; return;
                }
            }
        }

        /// <summary>
        /// Left empty so onClick is not raised again on release; OnPointerDown raises it instead.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (interactable)
                onClick?.Invoke();

            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.AutoAttack))
            {
                checkButton?.Invoke(true);
            }
            else
            {
                checkButton?.Invoke(false);
            }
            // 押した瞬間じゃなく、押している間も判定しています。
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            checkButton?.Invoke(false);
            // 離した瞬間
        }

        /// <summary>
        /// Sending false here keeps a button that is disabled while pressed from leaving its input
        /// set.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (AppInput.Instance != null)
            {
                checkButton?.Invoke(false);
            }
        }

        protected override void OnDestroy()
        {
            if (AppInput.Instance != null)
            {
                checkButton?.Invoke(false);
            }
        }
    }
}
