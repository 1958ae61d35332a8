/*
 * Polls the configuration's LiteMode flag each frame and keeps this game object inactive while the
 * flag is on and active while it is off; the subscription is tied to the object's lifetime.
 */
using UnityEngine;
using UniRx;

/***
 * 重い処理を行う際に利用
 * ライトモードを選んだ場合に機能を無効化するという目的
 */
namespace app
{
    public class HeavyProcess : MonoBehaviour
    {
        private void Start()
        {
            var system = Singleton<SystemManager>.Instance;
            system.ObserveEveryValueChanged(x => x.configuration.isFlag(Configuration.Flag.LiteMode))
                .Subscribe(x => this.gameObject.SetActive(!x))
                .AddTo(this.gameObject);
        }
    }
}
