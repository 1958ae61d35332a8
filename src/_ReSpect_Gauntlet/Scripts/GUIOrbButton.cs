/*
 * Orb purchase button holding a price text, icon and selection cursor. When enabled, it
 * deactivates itself if its scenario flag condition is not met, unless this is a second run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
  public class GUIOrbButton : MonoBehaviour 
  {
    [SerializeField] public Text PriceText; // 値段表示
    [SerializeField] public Button Button; // ボタン
    [SerializeField] public Image Icon; // オーブのアイコン
    [SerializeField] public GameObject SelectCursor; // 選択カーソル
    [SerializeField] public Scenario.ScenarioFlag Flag; // サブシナリオ進行度フラグ
    [SerializeField] public int Progress = -1; // サブシナリオ進行度を参照する場合の進行度数値
    void OnEnable()
    {
      // A Flag of NONE means the button is always shown.
      if (Flag != Scenario.ScenarioFlag.NONE)
      {
        if (!Singleton<SystemManager>.Instance.isSecondRun)
        {
          // Progress of zero or more checks that progress value for the flag. The default of -1
          // checks only whether the flag is set.
          if (Progress >= 0)
          {
            if (!Singleton<SystemManager>.Instance.scenario.isProgress(Flag,Progress)) this.gameObject.SetActive(false);
          }
          else
          {
            if (!Singleton<SystemManager>.Instance.scenario.isScenario(Flag)) this.gameObject.SetActive(false);
          }
        }
      }
    }

    // 選択カーソルの出現を設定する
    public void setSelect(bool flag)
    {
      SelectCursor.SetActive(flag);
    }
  }
}
