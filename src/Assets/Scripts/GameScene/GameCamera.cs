/*
 * Drives an orthographic game camera that follows a player, shakes on request and snaps to a pixel
 * grid. Each Update first checks the main camera's aspect ratio. When it has changed, it resizes
 * this camera and the lighting camera, then rebuilds the lighting render texture and hands it to
 * Filter. Next, if the camera is not fixed, it smooth-damps basePosition toward the player and
 * adds shake, targetOffset and the limit clamps. If it is fixed, it only adds shake to
 * basePosition. basePosition is shared by setPosition, reset and both branches, and shake is set
 * by RequestCameraShake and used up frame by frame.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using app.manager;
using System.Runtime.CompilerServices;

namespace app
{
    public class GameCamera : MonoBehaviour
    {
        public float ShakeTimerMax = 0.2f;

        /// <summary>
        /// SmoothDamp keeps its velocity here between frames. reset zeroes it so a new follow
        /// starts without leftover momentum.
        /// </summary>
        private Vector3 smootingVelocity = Vector3.zero;
        /// <summary>
        /// Seconds of shake remaining; shaking happens only while this is above zero.
        /// </summary>
        private float shakeTimer { get; set; }
        private float amp { get; set; } = 2.5f;

        /// <summary>
        /// The limits default to the full float range, so clamping does nothing until they are set.
        /// They apply to the final position after shake and offset.
        /// </summary>
        public float cameraLimitXMin { get; set; } = float.MinValue;
        public float cameraLimitXMax { get; set; } = float.MaxValue;
        public float cameraLimitYMin { get; set; } = float.MinValue;
        public float cameraLimitYMax { get; set; } = float.MaxValue;

        /// <summary>
        /// A shorter request cannot cut short a longer shake. With 0.3 s left, a 0.2 s request
        /// returns early. With 0.1 s left, it replaces amp and sets the timer to 0.2.
        /// </summary>
        public void RequestCameraShake(float amp = 2.5f, float duration = 0.2f)
        {
            if (Singleton<SystemManager>.Instance.configuration.isFlag(Configuration.Flag.DisableCameraShake))
                return;

            if (shakeTimer > duration)
                return;

            this.amp = amp;
            shakeTimer = duration;
        }
        public static UnityEngine.Camera uiCamera
        {
            get
            {
                return UnityEngine.Camera.main;
            }
        }
        public UnityEngine.Camera cachedCamera { get; private set; }
        public Player player { get; set; } = null;

        /// <summary>
        /// Added after smoothing, so a change to the offset moves the camera at once instead of
        /// easing in.
        /// </summary>
        public Vector3 targetOffset { get; set; } = Vector3.zero;

        /// <summary>
        /// The smoothed follow position without shake or offset, so shake never builds up over
        /// frames. z is never changed by following.
        /// </summary>
        private Vector3 basePosition;
        public bool isFixed { get; set; } = false;

        private Vector3 localScale
        {
            get
            {
                return cachedCamera.transform.localScale;
            }
            set
            {
                cachedCamera.transform.localScale = value;
            }
        }
        private Vector3 position
        {
            get
            {
                return transform.position;
            }
            set
            {
                transform.position = value;
            }
        }
        /// <summary>
        /// The last aspect applied. It starts at 0, so the first frame with both serialized cameras
        /// assigned rebuilds the texture.
        /// </summary>
        private float aspect { get; set; }


        private void Awake()
        {
            cachedCamera = GetComponent<UnityEngine.Camera>();
            basePosition = position;
        }
        /// <summary>
        /// Moves the smoothing origin and the actual position together. smootingVelocity is kept as
        /// it is.
        /// </summary>
        public void setPosition(Vector3 pos)
        {
            basePosition = pos;

            transform.position = pos;
        }
        private void Start()
        {
            // Unless the camera is fixed, snaps basePosition to an already-assigned player so the
            // first frame does not ease in from the scene position.
            reset();

            Singleton<SystemManager>.Instance.onConfigurationChanged += onResolustionChanged;
            // Applies the current configuration at once, because the event fires only on later
            // changes.
            onResolustionChanged(Singleton<SystemManager>.Instance.configuration);
        }
        private void OnDestroy()
        {
            if (Singleton<SystemManager>.Instance != null)
            {
                Singleton<SystemManager>.Instance.onConfigurationChanged -= onResolustionChanged;
            }
        }
        /// <summary>
        /// Runs on any configuration change. The Default flag selects 1024x576 windowed, and
        /// anything else selects 512x288; both are 16:9.
        /// </summary>
        private void onResolustionChanged(Configuration config)
        {
            if (config.isFlag(Configuration.Flag.Default))
            {
                Screen.SetResolution(1024, 576, false);
                return;
            }
            Screen.SetResolution(512, 288, false);

        }
        public void reset()
        {
            if (player != null && !isFixed)
            {
                basePosition.x = player.position.x;
                basePosition.y = player.position.y;
            }
            smootingVelocity = Vector3.zero;
            shakeTimer = 0;
        }
        private void updateCameraShake(ref Vector3 pos)
        {
            if (shakeTimer > 0)
            {
                shakeTimer -= Time.deltaTime;
                // A random direction is chosen each frame at a fixed distance amp. For example,
                // amp 2.5 and angle 0 add 2.5 to y only.
                var angleRad = UnityEngine.Random.Range(0, Mathf.PI * 2);
                pos.x += amp * Mathf.Sin(angleRad);
                pos.y += amp * Mathf.Cos(angleRad);
            }
        }
        private void updatePosition()
        {
            if (player == null)
                return;

            var targetPos = player.position;
            var nextPos = basePosition;
            nextPos.x = targetPos.x;
            nextPos.y = targetPos.y;

            // Smoothing uses a 0.25 s smooth time, no speed cap and the ActorUpdate delta, while
            // the shake timer counts down with Time.deltaTime.
            nextPos = basePosition = Vector3.SmoothDamp(basePosition, nextPos, ref smootingVelocity, 0.25f, float.MaxValue, DeltaTimeController.getDeltaSec(DeltaTimeController.Type.ActorUpdate));
            updateCameraShake(ref nextPos);

            nextPos += targetOffset;

            nextPos.x = nextPos.x.clamp(cameraLimitXMin, cameraLimitXMax);
            nextPos.y = nextPos.y.clamp(cameraLimitYMin, cameraLimitYMax);

            position = nextPos;
        }

        private void updateScreenSize()
        {
            // 16:9 or wider gives 144, 4:3 or narrower gives 150, and in between the size is
            // interpolated. Aspect 1.5 gives ratio (1.5−1.778)/(1.333−1.778)=0.625, so the size is
            // 147.75. Both cameras stay the same size.
            if (UnityEngine.Camera.main.aspect >= 16.0f / 9.0f)
            {
                cachedCamera.orthographicSize = 144;

                LightingCamera.orthographicSize = 144;
            }
            else
            if (UnityEngine.Camera.main.aspect <= 4.0f / 3.0f)
            {
                cachedCamera.orthographicSize = 150;
                LightingCamera.orthographicSize = 150;
            }
            else
            {
                var ratio = (UnityEngine.Camera.main.aspect - 16.0f / 9.0f) / (4.0f / 3.0f - 16.0f / 9.0f);
                var size = Mathf.Lerp(144.0f, 150.0f, ratio);
                cachedCamera.orthographicSize = size;
                LightingCamera.orthographicSize = size;
            }
        }
        private void Update()
        {
            if (UnityEngine.Camera.main.aspect != aspect)
            {
                // If either serialized reference is missing, aspect is not stored, so this check
                // repeats every frame.
                if (LightingCamera != null && this.Filter != null)
                {
                    updateScreenSize();
                    aspect = UnityEngine.Camera.main.aspect;
                    if (LightingCamera.targetTexture != null)
                    {
                        LightingCamera.targetTexture.Release();
                    }
                    // The old texture is released before being replaced. Its width is 128 and its
                    // height is 128/aspect, so 16:9 gives 72.
                    LightingCamera.targetTexture = new RenderTexture(128, (int)(128.0f / aspect), 24, RenderTextureFormat.ARGB32);
                    Filter.setTexture(LightingCamera.targetTexture);
                }
            }
            if (!isFixed)
            {
                updatePosition();
            }
            else
            {
                var pos = basePosition;
                updateCameraShake(ref pos);
                position = pos;
            }


            //丸めこみを防ぐためにスクリーンにあったピクセルにあてはめる。
            var pos2 = position;
            // pos2.x − (pos2.x − x) reduces to x, so each axis becomes its rounded value plus 0.1.
            // If x rounds to 11, the result is 11.1. basePosition is untouched, so snapping does
            // not feed back into smoothing.
            var x = pos2.x.round();
            var y = pos2.y.round();
            pos2.x = pos2.x - (pos2.x - x) + 0.1f;
            pos2.y = pos2.y - (pos2.y - y) + 0.1f;
            position = pos2;
        }

        /// <summary>
        /// Both must be assigned in the inspector for aspect changes to be handled.
        /// </summary>
        [SerializeField] private UnityEngine.Camera LightingCamera;
        [SerializeField] private Filter Filter;
    }
}
