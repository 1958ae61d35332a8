/*
 * Restores play after a continue: PlayerRelive calls setExpUP, resumes the game manager, shows the
 * HUD, requests the continue, hides the continue panel and then clears pending touch input.
 */
using UnityEngine;

namespace app
{
    public class GetAndroid : MonoBehaviour
    {
        public static GameObject ContinuePanel;
        [SerializeField]
        GameObject HudPanel = null;

        // Start is called before the first frame update
        void Start() { }

        // Update is called once per frame
        void Update()  { }

        public void PlayerRelive()
        {
            Debug.LogWarning("进入PlayerRelive方法============");
            Singleton<SystemManager>.Instance.setExpUP();
            // Looked up by name on each call and stored in the shared static field;
            // GameObject.Find only returns active objects, so the object named GUIContinue must be
            // active when this runs.
            ContinuePanel = GameObject.Find("GUIContinue");
            Debug.Log("Exit Pause");
            Singleton<app.manager.GameManager>.Instance.resume();
            HudPanel.gameObject.SetActive(true);
            Debug.Log("Reqest Continue;");
            Singleton<app.manager.GameManager>.Instance.gameContinue();
            Debug.Log("Panel off;");
            ContinuePanel.gameObject.SetActive(false);
            Singleton<global::TouchEventHandler>.Instance.clear();
        }
    }
}
