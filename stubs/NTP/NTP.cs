// Stand-in for NTP (the game's time-server client, a component on the SystemManager prefab): answers the
// machine's clock, in Unix seconds, at once; plus `ahead`, time that a test lets pass between launches.
using System;
using UnityEngine;

public class NTP : MonoBehaviour
{
    // Tests: how far the clock has moved on (e.g. the hours a game stays closed). Not reset by a new launch.
    public static TimeSpan ahead;

    public void GetTimestamp(Action<long?> callback) => callback?.Invoke((DateTimeOffset.UtcNow + ahead).ToUnixTimeSeconds());
}
