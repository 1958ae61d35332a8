/*
 * When the title scene object starts, sets SystemManager's play mode to Title; Update and onStart
 * do nothing.
 */
using app.manager;
using UnityEngine;

namespace app {
  public class Title : MonoBehaviour {
    void Start()
    {
      Singleton<SystemManager>.Instance.playMode = SystemManager.PlayMode.Title;
    }

    void Update()
    {
    }


    public void onStart()
    {
    }
  }
}
