using UnityEngine;

namespace app
{
    /// <summary>
    /// 近づいて長押しで調べられるもの（宝箱・店・出口など）。GameManager.registerInteractable で登録する。
    /// </summary>
    public interface Interactable
    {
        /// <summary>位置</summary>
        Vector3 position { get; }
        /// <summary>調べられる距離</summary>
        float range { get; }
        /// <summary>調べ終わるまでの時間（フレーム）</summary>
        float maxTime { get; }
        /// <summary>表示する名前</summary>
        string text { get; }
        /// <summary>今調べられるか</summary>
        bool isActive { get; }
        /// <summary>破棄済み（登録から外す）</summary>
        bool isDisposed { get; }
        /// <summary>調べ終えたか</summary>
        bool interacted { get; set; }

        /// <summary>調べ終えたときに呼ばれる</summary>
        void onInteract();
    }
}
