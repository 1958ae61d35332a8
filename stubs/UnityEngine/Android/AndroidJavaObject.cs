// Stand-in for UnityEngine.AndroidJavaClass / AndroidJavaObject (Unity engine): there is no Android device
// here, so reading a Java field or calling a Java method throws, as the engine does off-device; except the
// game's rewarded-video plugin on the current activity: "_ShowRewardVideo" plays the video at once and, on
// the next frame, tells its end to the receiver of that reward as the plugin would, through UnitySendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // Reward name given to _ShowRewardVideo -> the GameObject and the method the plugin answers to.
        // The receivers are the game's scripts, so their objects are found by the script's class name too.
        static readonly Dictionary<string, (string gameObject, string method)> rewardReceivers = new Dictionary<string, (string, string)>
        {
            { "BOSS", ("BossArea", "BOSSVideoReward") },
            { "Miner", ("Miner", "FirstYesReward") },
            { "Mine", ("Mine", "DoubleReward") },
            { "SearchPet", ("GUIPetShop", "SearchPet") },
            { "PlayerRelive", ("HUDContoller", "PlayerRelive") },
            { "BaseTreasure", ("BaseTreasureBox", "finishTreasure") },
        };

        // What the host and tests read: the rewarded videos asked for, in order.
        public static readonly List<string> rewardVideosShown = new List<string>();

        internal static void reset() => rewardVideosShown.Clear();   // Engine.reset: a fresh process

        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            }
            throw new Exception("No Android device here: " + className + "." + fieldName);
        }

        public void Call(string methodName, params object[] args)
        {
            if (className == "com.unity3d.player.UnityPlayerActivity" && methodName == "_ShowRewardVideo" && args.Length == 1 && args[0] is string name)
            {
                rewardVideosShown.Add(name);
                if (!rewardReceivers.TryGetValue(name, out var receiver)) return;
                Action send = null;
                send = () => { Engine.onUpdate -= send; UnitySendMessage(receiver.gameObject, receiver.method, name); };
                Engine.onUpdate += send;
                return;
            }
            throw new Exception("No Android device here: " + className + "." + methodName);
        }

        // As Unity's UnitySendMessage: the active GameObject of that name (here also: the one holding a script of
        // that class, active or not) gets SendMessage(method, message) — every script on it with that method, taking the string or nothing.
        static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            var target = GameObject.Find(gameObjectName);
            if (target == null)
            {
                foreach (var c in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    if (c.GetType().Name == gameObjectName && c.gameObject.activeInHierarchy) { target = c.gameObject; break; }
                }
            }
            if (target == null)   // the game's receiver may be hidden while the video plays (the HUD pauses itself)
            {
                foreach (var root in Engine.roots())
                    foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
                        if (target == null && c.GetType().Name == gameObjectName) target = c.gameObject;
            }
            if (target == null)
            {
                Debug.LogWarning("UnitySendMessage: no GameObject " + gameObjectName);
                return;
            }
            foreach (var c in target.GetComponents<MonoBehaviour>())
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var withArg = c.GetType().GetMethod(methodName, flags, null, new[] { typeof(string) }, null);
                var noArg = c.GetType().GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (withArg != null) withArg.Invoke(c, new object[] { message });
                else noArg?.Invoke(c, null);
            }
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
