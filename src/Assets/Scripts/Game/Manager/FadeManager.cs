/*
 * Fades a full-screen UI Image. fadeIn and fadeOut set a countdown and choose a per-frame updater,
 * which Update runs while Panel is assigned. Each step lowers the timer by the USER delta time and
 * sets the panel alpha from the remaining ratio. When the timer hits zero, the step clears the
 * updater, fires the handler once and sets isFaded. A new call replaces any running fade and its
 * handler.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace app.manager
{
    public class FadeManager : Singleton<FadeManager>
    {
        [SerializeField] private Image Panel;

        Color fadeColor { get; set; } = Color.black;
        private float timer { get; set; }
        private float maxTime { get; set; }
        public bool isFaded { get; private set; }
        System.Action updater { get; set; }
        System.Action eventHandler { get; set; }
        private float deltaTime => DeltaTimeController.getDeltaTime(DeltaTimeController.Type.USER);
        /// <summary>
        /// fadeIn keeps the colour set by the last fadeOut, and uses black if fadeOut has never
        /// run.
        /// </summary>
        public void fadeIn(float time = 60, System.Action handler = null)
        {
            setupInternal(time, handler);
            updater = updateFadeIn;
        }
        public void fadeOut(float time = 60, System.Action handler = null, Color col = default)
        {
            // The default colour is transparent black. Alpha is overwritten every step, so
            // omitting col fades to black.
            fadeColor = col;
            setupInternal(time, handler);
            updater = updateFadeOut;
        }
        private void setupInternal(float time, System.Action handler)
        {
            this.timer = time;
            this.maxTime = time;
            Panel.gameObject.SetActive(true);
            eventHandler = handler;
        }
        void updateFadeIn()
        {
            if (updateInternal((f) => { return f; }))
            {
                // The updater is still set here only if the handler started another fade. In that
                // case the panel stays active for the new fade.
                if (updater == null)
                {
                    Panel.gameObject.SetActive(false);
                }
                isFaded = false;
            }
        }
        void updateFadeOut()
        {
            if (updateInternal((f) => { return 1.0F - f; }))
            {
                isFaded = true;
            }
        }
        bool updateInternal(System.Func<float, float> colorControl)
        {
            this.timer -= deltaTime;
            bool isEnded = false;

            if (this.timer <= 0F)
            {
                this.timer = 0F;
                updater = null;

                // The handler is cleared before it is invoked, so a handler that starts a new fade
                // keeps the new fade's handler.
                var handler = eventHandler;
                eventHandler = null;
                handler?.Invoke();

                isEnded = true;
            }
            // With maxTime 60 and timer 15, rate is 0.25, giving alpha 0.25 while fading in and
            // 0.75 while fading out. A zero time skips straight to rate 0, which is fully clear
            // for fadeIn and fully opaque for fadeOut.
            var rate = this.maxTime > 0F ? this.timer / this.maxTime : 0F;
            var col = fadeColor;
            col.a = colorControl(rate);

            Panel.color = col;

            return isEnded;
        }
        void Update()
        {
            if (Panel != null)
            {
                updater?.Invoke();
            }
        }
    }
}
