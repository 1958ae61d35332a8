/*
 * A button that fires its click on press instead of release, keeps the input guard on while it is
 * held, and clears the guard on release, disable or destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace app
{
    public class GUIGuardButton : Button
    {
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (interactable)
            {
                Singleton<AppInput>.Instance?.setGuard(true);
                onClick?.Invoke();
            }
        }
        /// <summary>
        /// Left empty so the click fired on press does not fire again on release.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
        }
        public override void OnPointerUp(PointerEventData eventData)
        {
            Singleton<AppInput>.Instance?.setGuard(false);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            Singleton<AppInput>.Instance?.setGuard(false);
        }
        protected override void OnDestroy()
        {
            Singleton<AppInput>.Instance?.setGuard(false);
        }
    }
}
