/*
 * Singleton polled each frame. While a touch or the left mouse button is down, IsDragging is the
 * opposite of isMask, and releasing clears both flags.
 */
using UnityEngine;

// 画面(タッチパネル)のドラッグ。ボタンの上で始まった押下(isMask)はドラッグにしない
public class TouchEventHandler : app.Singleton<TouchEventHandler>
{
    //ドラッグ中
    public bool IsDragging { get; set; }

    //今の押下を無視する(ボタンが押された)。離すと解除
    public bool isMask { get; set; }

    public void clear()
    {
        IsDragging = false;
        // Setting isMask keeps the press in progress from becoming a drag until it is released.
        isMask = true;
    }

    void Update()
    {
        bool down = Input.touchCount > 0 || Input.GetMouseButton(0);
        if (!down)
        {
            IsDragging = false;
            isMask = false;
            return;
        }
        IsDragging = !isMask;
    }
}
