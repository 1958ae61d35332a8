/*
 * Hides a gate at scene start unless it is unlocked. The exchanger variant needs the Swamp
 * scenario started, the other needs Sanctuary progress of at least 5, and a second run unlocks
 * both. The check runs only in Start, so later story changes take effect the next time the object
 * starts.
 */
using UnityEngine;
using app.manager;

namespace app {
  public class TimeGate : MonoBehaviour {
    [SerializeField]
    bool Exchanger;
    void Start()
    {
      if(Exchanger && !Singleton<SystemManager>.Instance.isSecondRun && 
        !Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario02_Swamp))
      {
        gameObject.SetActive(false);
        return;
      }

      if(!Exchanger && !Singleton<SystemManager>.Instance.isSecondRun && 
        !Singleton<SystemManager>.Instance.scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 5))
      {
        gameObject.SetActive(false);
        return;
      }
    }
  }
}
