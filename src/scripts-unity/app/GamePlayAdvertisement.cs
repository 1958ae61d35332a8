/*
 * Shows a Unity Ads video and calls back when it is done. Start initializes the service and
 * registers this listener on supported platforms. doAdvertise stores the callback, then shows the
 * video placement, or invokes the callback straight away when that placement is not ready. When
 * the video ends, the callback runs, and a skipped or finished view grants the experience bonus
 * through SystemManager.
 */
using UnityEngine;
using UnityEngine.Advertisements;

namespace app
{
    public class GamePlayAdvertisement : MonoBehaviour, IUnityAdsListener
    {
        static public string PlacementID_Video = "video";
        static public string PlacementID_RewardedVideo = "rewardedVideo";

        static public readonly string GameID = "YOUR_ADS_GAME_ID";
        static public readonly bool TestMode = false;

        private System.Action onAdvertisementFinished { get; set; } = null;

        private void Start()
        {
            if (Advertisement.isSupported)
            {
                Advertisement.Initialize(GameID, TestMode);
                Advertisement.AddListener(this);
            }
        }

        public void doAdvertise(System.Action advFinishedEvent)
        {
            onAdvertisementFinished = advFinishedEvent;
            if (Advertisement.IsReady(PlacementID_Video))
            {
                Advertisement.Show(PlacementID_Video);
            }
            else
            {
                onAdvertisementFinished?.Invoke();
            }
        }

        public void OnUnityAdsDidError(string message)
        {
            Debug.Log("Advertisement initialize failed." + message);
        }

        public void OnUnityAdsReady(string placementId)
        {
            Debug.Log("Advertisement initialized." + placementId);
        }
        /// <summary>
        /// Results for any other placement, including the rewarded one, are ignored. A failed show
        /// still runs the callback but grants no bonus.
        /// </summary>
        public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
        {
            if (placementId != PlacementID_Video)
                return;

            onAdvertisementFinished?.Invoke();
            if (showResult == ShowResult.Skipped || showResult == ShowResult.Finished)
            {
                SystemManager.Instance.setExpUP();
            }
        }

        public void OnUnityAdsDidStart(string placementId)
        {
            Debug.Log("Advertisement started." + placementId);
        }
    }
}
