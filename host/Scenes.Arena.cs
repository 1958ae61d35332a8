// The arena (Arena scene): the dungeon's GameManager and HUD in Arena mode, and ArenaActivator, which loads the
// waves of Arena/<difficulty> (Unity scenes are not here).
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static class Arena
        {
            internal static Root[] scene() => new[]
            {
                new Root("GameManager", new[] { "GameManager" }, g =>
                {
                    set(g, "GameManager", "Mode", "Arena");
                    prefabs(g, "GameManager", Farm.clonedByGameManager);
                    Farm.floor(g, -5, 5, -5, 5);
                    Story.camera(g);
                }),
                new Root("HUD", new[] { "HUDContoller" }, g =>
                {
                    hud(g);                                                     // the dungeon's HUD
                    var result = g.transform.parent.Find("Result").gameObject;
                    set(result, "GUIResult", "IsArenaMode", true);
                    result.transform.Find("ButtonRetry").gameObject.SetActive(true);    // the arena's result offers a retry
                    label(result, "MBLeaderboard/ButtonOK/Text", 109);
                }),
                root("ArenaActivator"), root("AppInput"), root("EnemyManager"), root("FadeManager"),
                new Root("SEManager", new[] { "SEManager" }, g => filled(g, "SEManager", "AudioResources", 17)), root("BgmManager"), root("CollisionSystem"),
                root("TouchEventHandler"),
            };
        }
    }
}
