/*
 * Plays the opening or ending text scroll. UI delta time is accumulated until it reaches Timer, or
 * the Skip button is pressed, and then gotoTitle runs. In the opening, gotoTitle fades everything
 * out and hands over to the tutorial once the BGM fade completes. In the ending, it fades the text
 * out, shows "END", crossfades the audio and then reveals the title button, whose click runs exit
 * to fade out and return to the title screen. isFinished makes each sequence start only once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using app.manager;

namespace app
{
  // OP・ED
  public class GUIOpening : MonoBehaviour
  {
    [SerializeField] Text Message;
    [SerializeField] Text SkipText; // スキップボタンのテキスト表示
    [SerializeField] Button Skip; // スキップボタン
    /// <summary>
    /// When false, the opening branch is used in Start and gotoTitle.
    /// </summary>
    [SerializeField] bool IsEnding; // ENDINGフラグ（OPの場合打ち止め設定となる）
    [SerializeField] Filter Filter; // レターボックスフィルター
    [SerializeField] AudioSource BGM; // 背景音
    [SerializeField] AudioSource SE0; // ここのところの音（ED）
    [SerializeField] AudioSource SE1; // SEの音（ED）
    [SerializeField] Text TheEnd; // 「END」の表示
    [SerializeField] Image BackGround; // 背景イメージ
    [SerializeField] Text TitleText; // タイトル画面へボタンのテキスト表示
    [SerializeField] Button TitleButton; // タイトル画面へボタン
    bool isFinished { get; set; } // 表示終了の判定
    [SerializeField] float Timer = 45.0f * 60.0f; // 文章が上がる時間
    [SerializeField] float EndY = 500.0f; // 文章の終了地点
    float initY; // 文章の初期値
    /// <summary>
    /// Elapsed time, accumulated from the UI delta time in Update.
    /// </summary>
    float timer;

    void Start()
    {
      Skip.OnClickAsObservable().Subscribe(_ => gotoTitle()).AddTo(this.gameObject);
      // TitleButton is optional here. Only when it is assigned does its click run exit.
      if (TitleButton != null) TitleButton.OnClickAsObservable().Subscribe(_ =>  exit()).AddTo(this.gameObject);
      // The starting y position is recorded so the scroll can interpolate from it.
      initY = Message.transform.localPosition.y;
      if (!IsEnding)
      {
        BackGround.DOColor(new Color(0.33f,0.33f,0.33f,1.0f),3.0f*60.0f);
        BGM.DOFade(1.0f,1.0f*60.0f);
      }
    }


    void Update()
    {
      timer += app.manager.DeltaTimeController.getDeltaTime (DeltaTimeController.Type.UI);
      if (timer >= Timer)
      {
        gotoTitle();
        return;
      }
      // Mathf.Lerp clamps its fraction to 0..1. For example, with initY 0 and EndY 500, when half
      // of Timer has passed the text is at y = 250.
      this.Message.transform.localPosition = new Vector3(0,Mathf.Lerp(initY,EndY,timer/Timer),0);
    }

    // ゲーム終了
    public void exit()
    {
      // The button is disabled first so that a second click cannot queue the fades again. The
      // title scene is loaded when the END fade completes.
      TitleButton.interactable = false;
      TitleText.DOFade(0.0f,1.0f*60.0f);
      TheEnd.DOColor(new Color(1.0f,1.0f,1.0f,0.0f),3.0f*60.0f).OnComplete(() => Singleton<SystemManager>.Instance.gotoTitle());
      this.Filter.stopLerp();
    }

    void doTitle()
    {
      // Called when the skip text has faded in the ending. The title button becomes clickable only
      // after its text fade-in completes, after a delay.
      Skip.gameObject.SetActive(false);
      TitleButton.gameObject.SetActive(true);
      TitleText.DOFade(1.0f,1.0f*60.0f).SetDelay(1.0f*60.0f).OnComplete(() => TitleButton.interactable = true);
    }

    void gotoTitle()
    {
      if (IsEnding)
      {
        if (!isFinished)
        {
          this.Filter.requestLerp();
          this.Message.DOColor(new Color(1.0f,1.0f,1.0f,0.0f),3.0f*60.0f);
          TheEnd.DOColor(new Color(1.0f,1.0f,1.0f,1.0f),3.0f*60.0f).SetDelay(3.0f*60.0f);
          BGM.DOFade(0.0f,1.0f*60.0f);
          SE0.DOFade(1.0f,3.0f*60.0f);
          SE1.DOFade(0.5f,3.0f*60.0f);
          isFinished = true;
          Skip.interactable = false;
          // The SkipText fade drives the next step: when it completes, doTitle shows the title
          // button.
          SkipText.DOFade(0.0f,3.0f*60.0f).OnComplete(doTitle);
        }
      }
      else
      {
        if (isFinished) return;
        isFinished = true;
        Skip.interactable = false;
        SkipText.DOFade(0.0f,2.0f*60.0f);
        BackGround.DOColor(new Color(0.0f,0.0f,0.0f,0.0f),2.0f*60.0f);
        // The tutorial is started from the BGM fade's completion, so it waits for the audio to
        // fade out.
        BGM.DOFade(0.0f,2.0f*60.0f).OnComplete(doTutorial);
        TheEnd.DOFade(0.0f,2.0f*60.0f);
      }
    }

    void doTutorial()
    {
      Singleton<SystemManager>.Instance.gotoTutorial();
    }
  }
}
