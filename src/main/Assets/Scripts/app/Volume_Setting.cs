/*
 * Maps the BGM and SE volumes from the configuration onto audio mixer parameters. It updates them
 * whenever SystemManager reports a configuration change.
 */
using UnityEngine;
using UnityEngine.Audio;
using UniRx;

namespace app
{
    // サウンド音量を変更するコンポーネント
    public class VolumeSetting : MonoBehaviour
    {
        private const float MAX = 8f; // 最大値
        private const float MIN = -80f; // 最小値

        /// <summary>オーディオミキサーを指定します</summary>
        [SerializeField]
        private AudioMixer Mixer;

        private void Start()
        {
            // Registers the handler first, then calls changeConfigValue, so any notification that
            // call raises reaches this component.
            SystemManager.Instance.onConfigurationChanged += notifyConfigurationChanged;
            SystemManager.Instance.changeConfigValue();
        }

        private void OnDestroy()
        {
            if(SystemManager.Instance != null)
            {
                SystemManager.Instance.onConfigurationChanged -= notifyConfigurationChanged;
            }
        }

        private float convertVolume(float f)
        {
            // A value of 0.5 gives 4, 1 gives 8, -0.5 gives -40 and -1 gives -80. A value of 2
            // gives 16, which the clamp cuts to 8.
            if (f >= 0f) f *= MAX; //0以上なら上限値を掛ける
            else f = -f * MIN; //0未満なら下限値を掛ける
            return Mathf.Clamp(f, MIN, MAX); //最後に最大値最小値の範囲内でClampして返す
        }

        private void notifyConfigurationChanged(Configuration config)
        {
            Mixer.SetFloat("BGMVolume", convertVolume(config.bgmVolume));
            Mixer.SetFloat("SEVolume", convertVolume(config.seVolume));
        }
    }
}
