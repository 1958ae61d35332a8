/*
 * Reusable message box with OK, Yes and No buttons. On enable it hides all three buttons, sets a
 * 20-unit lock timer and subscribes observers that copy each button's computed interactable state
 * onto its Button. Update counts the timer down with UI delta time. A button becomes pressable
 * only when the timer has reached zero and its enabled flag is true. Callers set text and then
 * call enableOK or enableYesNo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using app.manager;

namespace app
{
  // 汎用メッセージボックス
  public class GUIMessageBox : MonoBehaviour
  {
    [SerializeField] Text Message;
    [SerializeField] public Button ButtonOK; // OKボタン
    [SerializeField] public Button ButtonYes; // YESボタン
    [SerializeField] public Button ButtonNo; // NOボタン
    public bool buttonOKEnabled { get; set; } = true; // OKボタンを押せるかのフラグ
    public bool buttonYesEnabled { get; set; } = true; // YESボタンを押せるかのフラグ
    public bool buttonNoEnabled { get; set; } = true; // NOボタンを押せるかのフラグ
    /// <summary>
    /// While this timer is above zero, no button can be pressed, whatever its enabled flag says.
    /// </summary>
    float interactableTimer { get; set; }

    IDisposable dButtonOK { get; set; }
    IDisposable dButtonYes { get; set; }
    IDisposable dButtonNo { get; set; }
    bool isButtonOKInteractable { get { return interactableTimer <= 0.0f && buttonOKEnabled; } }
    bool isButtonYesInteractable { get { return interactableTimer <= 0.0f && buttonYesEnabled; } }
    bool isButtonNoInteractable { get { return interactableTimer <= 0.0f && buttonNoEnabled; } }

    void disposeButtons()
    {
      // The if only guards Dispose. The field is set to null on every call.
      if (dButtonOK != null) dButtonOK.Dispose();dButtonOK=null;
      if (dButtonYes != null) dButtonYes.Dispose();dButtonYes=null;
      if (dButtonNo != null) dButtonNo.Dispose();dButtonNo=null;
    }

    void Awake()
    {
      // All three buttons share one color block from the system manager.
      var block = Singleton<SystemManager>.Instance.Color.ButtonColors;
      ButtonOK.colors = block;
      ButtonYes.colors = block;
      ButtonNo.colors = block;
    }

    void Update()
    {
      // The timer counts down in UI delta time, so it stops below zero on the first frame that
      // crosses it.
      if (interactableTimer > 0.0f) interactableTimer -= app.manager.DeltaTimeController.getDeltaTime (DeltaTimeController.Type.UI);
    }

    void OnEnable()
    {
      this.ButtonOK.gameObject.SetActive(false);
      this.ButtonYes.gameObject.SetActive(false);
      this.ButtonNo.gameObject.SetActive(false);
      interactableTimer = 20.0f; // メッセージ表示直後はボタンを押せないように
      // ObserveEveryValueChanged checks the property every frame and pushes only changes to the
      // Button. AddTo also ends the subscription when the GameObject is destroyed.
      dButtonOK = this.ObserveEveryValueChanged(x => x.isButtonOKInteractable).Subscribe(x => ButtonOK.interactable = x).AddTo(this.gameObject);
      dButtonYes = this.ObserveEveryValueChanged(x => x.isButtonYesInteractable).Subscribe(x => ButtonYes.interactable = x).AddTo(this.gameObject);
      dButtonNo = this.ObserveEveryValueChanged(x => x.isButtonNoInteractable).Subscribe(x => ButtonNo.interactable = x).AddTo(this.gameObject);
    }

    public string text { get { return this.Message.text; } set { this.Message.text = value; } }


    // 基本的に出現時はどちらのボタンも隠す
    public void hideButtons()
    {
      this.ButtonYes.gameObject.SetActive(false);
      this.ButtonNo.gameObject.SetActive(false);
      this.ButtonOK.gameObject.SetActive(false);
      // After the subscriptions are disposed, the buttons' interactable state stays where it was
      // until the next OnEnable subscribes again.
      disposeButtons();
    }

    // OKを有効にする
    public void enableOK()
    {
      this.ButtonOK.gameObject.SetActive(true);
    }

    // Yes/Noを有効にする
    public void enableYesNo()
    {
      this.ButtonYes.gameObject.SetActive(true);
      this.ButtonNo.gameObject.SetActive(true);
    }
  }
}
