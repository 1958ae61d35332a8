// Stand-in for UnityEngine.Advertisements (Unity Ads): once initialized every placement is ready, and an ad
// "plays" at once: Show tells every listener OnUnityAdsDidStart, then OnUnityAdsDidFinish(placement, Finished)
// (before Initialize: OnUnityAdsDidError, then Failed).
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public interface IUnityAdsListener
    {
        void OnUnityAdsReady(string placementId);
        void OnUnityAdsDidError(string message);
        void OnUnityAdsDidStart(string placementId);
        void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
    }

    public static class Advertisement
    {
        static readonly List<IUnityAdsListener> listeners = new List<IUnityAdsListener>();

        public static bool isSupported => true;
        public static bool isInitialized { get; private set; }
        public static string gameId { get; private set; }
        // What the host and tests read: the placements shown, in order.
        public static readonly List<string> shown = new List<string>();

        internal static void reset() { listeners.Clear(); shown.Clear(); isInitialized = false; gameId = null; }   // Engine.reset: a fresh process

        public static void Initialize(string gameId, bool testMode)
        {
            Advertisement.gameId = gameId;
            isInitialized = true;
        }

        public static bool IsReady(string placementId) => isInitialized && !string.IsNullOrEmpty(placementId);

        public static void AddListener(IUnityAdsListener listener) { if (!listeners.Contains(listener)) listeners.Add(listener); }
        public static void RemoveListener(IUnityAdsListener listener) => listeners.Remove(listener);

        public static void Show(string placementId)
        {
            listeners.RemoveAll(l => l is Object o && o == null);   // listeners whose objects were destroyed
            if (!IsReady(placementId))
            {
                foreach (var l in listeners.ToArray()) l.OnUnityAdsDidError("placement not ready: " + placementId);
                foreach (var l in listeners.ToArray()) l.OnUnityAdsDidFinish(placementId, ShowResult.Failed);
                return;
            }
            shown.Add(placementId);
            foreach (var l in listeners.ToArray()) l.OnUnityAdsDidStart(placementId);
            foreach (var l in listeners.ToArray()) l.OnUnityAdsDidFinish(placementId, ShowResult.Finished);
        }
    }
}
