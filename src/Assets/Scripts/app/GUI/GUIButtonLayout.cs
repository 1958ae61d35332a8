/*
 * Places the on-screen pad buttons and, when IsEditMode is set, lets the player rearrange them.
 * Positions and sizes come from the saved configuration while the CustomPad flag is set, and
 * otherwise from the initial table at scale 1. In edit mode, clicking a button selects it, the
 * slider resizes it, and holding then dragging moves it. Exit writes the layout back to the
 * configuration, saves it and raises the pad layout change. Play-mode instances subscribe to that
 * change and rerun initLayout, so Buttons and Icons must share one index order with the
 * configuration arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Async;
using UniRx.Triggers;

namespace app
{
    public class GUIButtonLayout : MonoBehaviour
    {
        /// <summary>
        /// Low end of the selection pulse: white at 10% alpha, so the selected button fades between
        /// nearly clear and full white.
        /// </summary>
        static readonly Color SelectedColor = new Color(1f, 1f, 1f, 0.1f);

        [SerializeField]
        Button[] Buttons = null;
        [SerializeField]
        Image[] Images = null;
        [SerializeField]
        Image[] Icons = null;

        [SerializeField]
        Button ResetButton = null;
        [SerializeField]
        Slider SizeSlider = null;
        [SerializeField]
        Button ExitButton = null;
        [SerializeField]
        Button SwapButton = null;
        [SerializeField]
        Button ReverseButton = null;

        public bool IsEditMode = true;
        /// <summary>
        /// selected is the button being edited, dragged is the one following the pointer until
        /// release, and isEdited records any change that onExit must save.
        /// </summary>
        Button selected { get; set; } = null;
        Image selectedIcon { get; set; } = null;
        Button dragged { get; set; } = null;
        bool isEdited { get; set; } = false;
        float colorTimer { get; set; } = 0f;
        float dragTimer { get; set; } = 0f;
        /// <summary>
        /// Working copy of the button colors; Update rewrites its normalColor every frame for the
        /// selected button.
        /// </summary>
        ColorBlock color = new ColorBlock();

        /// <summary>
        /// index is a position in Buttons and must be within range of whichever array supplies the
        /// value.
        /// </summary>
        public static Vector2 getButtonPosition(int index)
        {
            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.CustomPad))
                return Singleton<SystemManager>.Instance.configuration.buttonPositions[index];
            else
                return MasterTable.initialButtonPositions[index];
        }

        public static float getButtonSize(int index)
        {
            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.CustomPad))
                return Singleton<SystemManager>.Instance.configuration.buttonSize[index];
            else
                return 1f;
        }

        /// <summary>
        /// With no edits, the selection is cleared and the panel hides without saving. Otherwise
        /// positions and x scales are copied into the configuration only while CustomPad is set;
        /// after a reset has cleared it, only the flags are saved and the defaults apply.
        /// </summary>
        void onExit()
        {
            if (!IsEditMode) return;
            if (Singleton<SystemManager>.Instance == null) return;

            if (!isEdited)
            {
                initialize();
                gameObject.SetActive(false);
                return;
            }

            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.CustomPad))
            {
                var config = Singleton<SystemManager>.Instance.configuration;
                for (int i = 0; i < Buttons.Length; i++)
                {
                    config.buttonPositions[i] = Buttons[i].GetComponent<RectTransform>().anchoredPosition;
                    config.buttonSize[i] = Buttons[i].transform.localScale.x;
                }
            }
            initialize();
            isEdited = false;
            Singleton<SystemManager>.Instance.saveConfigValue();
            Singleton<SystemManager>.Instance.changePadLayout();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Gives the selected button back the normal colors before dropping the selection, so no
        /// pulse color stays on it.
        /// </summary>
        void initialize()
        {
            if (selected != null) selected.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
            selected = null;
            selectedIcon = null;
            dragged = null;
        }

        void initLayout()
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                var button = Buttons[i];
                if (button == null) continue;
                var icon = Icons[i];
                var pos = getButtonPosition(i);
                var trans = button.GetComponent<RectTransform>();
                var wsize = getButtonSize(i);
                trans.anchoredPosition = pos;
                // A stored size is negative when the guard button is reversed; x keeps the sign
                // and y uses the absolute value, so a size of -1.2 mirrors the button horizontally
                // at 1.2 times its size.
                var scale = new Vector3(wsize, wsize.abs(), 1.0f);
                trans.localScale = scale;

                if (icon != null)
                {
                    icon.rectTransform.anchoredPosition = pos;
                    icon.transform.localScale = scale;
                }

                if (IsEditMode)
                {
                    // Copied so each click handler captures its own index rather than the shared
                    // loop variable.
                    var index = i;
                    button.OnClickAsObservable().Subscribe(x =>
                    {
                        select(index);
                    }).AddTo(gameObject);

                    button.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
                }
            }
        }

        void Start()
        {
            initLayout();

            if (IsEditMode)
            {
                ResetButton.OnClickAsObservable().Subscribe(_ =>
                {
                    reset();
                }).AddTo(gameObject);

                // Slider moves are ignored while nothing is selected. The guard button keeps a
                // negative x while ReverseGuard is set, so resizing does not undo the mirror, and
                // the icon scales along with it.
                SizeSlider.OnValueChangedAsObservable().Where(_ => selected != null).Subscribe(x =>
                {
                    var size = new Vector3(x, x, 1.0f);
                    if (selected == Buttons[(int)Configuration.ButtonLayout.Guard])
                    {
                        if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.ReverseGuard))
                        {
                            size.x *= -1f;
                        }
                    }
                    selected.transform.localScale = size;
                    if (selectedIcon != null)
                    {
                        selectedIcon.transform.localScale = size;
                    }
                }).AddTo(gameObject);

                SwapButton.OnClickAsObservable().Subscribe(_ =>
                {
                    swapGuardButton();
                }).AddTo(gameObject);

                ReverseButton.OnClickAsObservable().Subscribe(_ =>
                {
                    reverseGuardButton();
                }).AddTo(gameObject);

                // Reverse can only be used while the guard button is the selection.
                this.ObserveEveryValueChanged(x => x.selected).Subscribe( x =>
                {
                    ReverseButton.interactable = (x == Buttons[(int)Configuration.ButtonLayout.Guard]);
                }).AddTo(gameObject);

                // The slider stays locked until select runs.
                SizeSlider.interactable = false;
                color = Singleton<SystemManager>.Instance.Color.ButtonColors;

                ExitButton.OnClickAsObservable().Subscribe(_ =>
                {
                    onExit();
                }).AddTo(gameObject);
            }
            else
            {
                // Play-mode instances rebuild their layout whenever an edited layout is saved;
                // OnDestroy removes this handler.
                Singleton<SystemManager>.Instance.onPadLayoutChanged += initLayout;
            }
        }

        /// <summary>
        /// Toggles CustomGuard and marks the layout as edited so onExit saves it.
        /// </summary>
        void swapGuardButton()
        {
            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.CustomGuard))
                Singleton<SystemManager>.Instance.configuration.subFlag(Configuration.Flag.CustomGuard);
            else
                Singleton<SystemManager>.Instance.configuration.addFlag(Configuration.Flag.CustomGuard);

            isEdited = true;
        }

        /// <summary>
        /// Toggles ReverseGuard and sets the sign of the guard button's x scale to match while
        /// keeping its size, so 1.2 becomes -1.2 and back again.
        /// </summary>
        void reverseGuardButton()
        {
            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.ReverseGuard))
            {
                Singleton<SystemManager>.Instance.configuration.subFlag(Configuration.Flag.ReverseGuard);
                var scale = Buttons[(int)Configuration.ButtonLayout.Guard].transform.localScale;
                scale.x = scale.x.abs();
                Buttons[(int)Configuration.ButtonLayout.Guard].transform.localScale = scale;
            }
            else
            {
                Singleton<SystemManager>.Instance.configuration.addFlag(Configuration.Flag.ReverseGuard);
                var scale = Buttons[(int)Configuration.ButtonLayout.Guard].transform.localScale;
                scale.x = scale.x.abs() * -1f;
                Buttons[(int)Configuration.ButtonLayout.Guard].transform.localScale = scale;
            }
            isEdited = true;
        }

        /// <summary>
        /// The swap button is only shown while ButtonGuard is set; this is checked each time the
        /// panel opens.
        /// </summary>
        void OnEnable()
        {
            if (IsEditMode)
            {
                SwapButton.gameObject.SetActive(Singleton<SystemManager>.Instance.configuration
                    .isFlag(Configuration.Flag.ButtonGuard));
            }
        }

        void OnDestroy()
        {
            if (Singleton<SystemManager>.Instance != null && !IsEditMode)
            {
                Singleton<SystemManager>.Instance.onPadLayoutChanged -= initLayout;
            }
        }

        /// <summary>
        /// Clears CustomPad and ReverseGuard, so getButtonPosition now returns the initial table,
        /// and puts every button and icon there at scale 1. The layout is marked edited so onExit
        /// saves the cleared flags.
        /// </summary>
        void reset()
        {
            Singleton<SystemManager>.Instance.configuration.subFlag(Configuration.Flag.CustomPad);
            Singleton<SystemManager>.Instance.configuration.subFlag(Configuration.Flag.ReverseGuard);

            isEdited = true;
            for (int i = 0; i < Buttons.Length; i++)
            {
                var button = Buttons[i];
                var icon = Icons[i];
                var pos = getButtonPosition(i);
                button.GetComponent<RectTransform>().anchoredPosition = pos;
                button.transform.localScale = Vector3.one;
                if (icon != null)
                {
                    icon.rectTransform.anchoredPosition = pos;
                    icon.transform.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// Selecting a button also arms dragging. Switching to a different button restores the
        /// previous one's colors and sets the slider to the new button's absolute size, which fires
        /// the slider handler and reapplies that size. dragTimer is reset so that a quick tap only
        /// selects.
        /// </summary>
        void select(int index)
        {
            var prev = selected;
            selected = Buttons[index];
            dragged = Buttons[index];
            selectedIcon = Icons[index];

            if (prev != selected)
            {
                if(prev != null)
                    prev.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
                SizeSlider.value = selected.transform.localScale.x.abs();
            }
            SizeSlider.interactable = true;
            dragTimer = 0f;
        }

        void Update()
        {
            if (!IsEditMode) return;

            // colorTimer grows by 10 per second, so the sine pulse below repeats about every 0.63
            // seconds, with the Lerp factor (sin + 1) * 0.5 staying between 0 and 1.
            colorTimer += Time.deltaTime * 10f;

            if (selected != null)
            {
                color.normalColor = Color.Lerp(SelectedColor, Color.white,
                    (colorTimer.sin() + 1.0f) * 0.5f);
                selected.colors = color;
            }

            // Lifting all touches, or releasing the left mouse button when touch is not supported,
            // ends any drag.
            if (Input.touchSupported)
            {
                if (Input.touchCount == 0)
                {
                    dragged = null;
                    return;
                }
            }
            else if (!Input.GetMouseButton(0))
            {
                dragged = null;
                return;
            }

            if (dragged == null)
                return;

            // A drag only starts once the pointer has been held for 0.15 seconds after selection.
            if (dragTimer < 0.15f)
            {
                dragTimer += Time.deltaTime;
                return;
            }

            Vector3 position = Vector3.zero;

            if (Input.touchSupported)
            {
                position = Input.GetTouch(0).position;
            }
            else
            {
                position = Input.mousePosition;
            }

            // Guard and assault buttons may go anywhere across the width, up to 60% of the height
            // on the left half and up to 80% on the right half; other buttons stay in the right
            // half below 80%. On a 1920x1080 screen, guard dragged to (400, 900) lands at (400,
            // 648).
            if (dragged == Buttons[(int)Configuration.ButtonLayout.Guard] ||
                dragged == Buttons[(int)Configuration.ButtonLayout.Assult])
            {
                position.x = position.x.clamp(0, Screen.width);
                if (position.x <= Screen.width * 0.5f)
                {
                    position.y = position.y.clamp(0, Screen.height * 0.6f);
                }
                else
                {
                    position.y = position.y.clamp(0, Screen.height * 0.8f);
                }
            }
            else
            {
                position.x = position.x.clamp(Screen.width * 0.5f, Screen.width);
                position.y = position.y.clamp(0, Screen.height * 0.8f);
            }
            dragged.transform.position = position;
            if (selectedIcon != null)
            {
                selectedIcon.transform.position = position;
            }
            // Any drag switches the configuration to the custom layout so that onExit saves the
            // new positions.
            Singleton<SystemManager>.Instance.configuration.addFlag(Configuration.Flag.CustomPad);
            isEdited = true;
        }
    }
}
