// Stand-in for NTP (the game's time-server client, a component on the SystemManager prefab): answers the
// machine's clock, in Unix seconds, at once.
using System;
using UnityEngine;

public class NTP : MonoBehaviour
{
    public void GetTimestamp(Action<long?> callback) => callback?.Invoke(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
}
