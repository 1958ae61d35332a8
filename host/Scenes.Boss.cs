// The boss stages (CaveBoss, ForestBoss, ...): what each boss scene holds, as the scene would (Unity scenes are not here).
// GameManager in BossBattle mode, the HUD, and BossArea with the boss (Resources/Enemies/<boss>), its gate and its messages.
using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // A boss scene: `boss` = the boss's prefab (Resources/Enemies/<boss>), `category` = BossArea's StageType,
        // `scenario` = the ScenarioFlag that its win records (the next area: it opens it; the castle's win ends the main story,
        // MainSenarioEnd, which opens the sanctuary; the ice cave, a side area, and the Old God open none: their own flag).
        static Root[] bossScene(string boss, string category, string scenario) => new[]
        {
            new Root("GameManager", new[] { "GameManager" }, g =>
            {
                set(g, "GameManager", "Mode", "BossBattle");
                prefabs(g, "GameManager", "PlayerPrefab=Player", "TreasureBoxPrefab=TreasureBox", "DamageNumber", "HitEffect=Effects/HitEffect", "Shadow",
                    "Warning", "Arrow", "DieEffect", "Lighting", "Coin", "Weapon", "Portion", "Heal", "Orb", "TBox", "PetIcon");
                cameraFilter(g.transform.Find("Camera").gameObject);
                set(g, "GameManager", "StageColor", Resources.Load("BossStageColor", type("StageColor")));
            }),
            new Root("BossArea", new[] { "BossArea" }, g => bossArea(g, boss, category, scenario)),
            // the dungeon's HUD (MainScene's), with the boss's life bar on the boss
            new Root("HUD", new[] { "HUDContoller" }, g =>
            {
                hud(g);
                set(g, "HUDContoller", "Boss", Object.FindObjectOfType(type("BossArea")) is Component a ? a.transform.Find("Boss").GetComponent(type("Enemy")) : null);
            }),
            root("AppInput"), root("EnemyManager"), root("FadeManager"), root("BgmManager"), root("CollisionSystem"), root("DebugManager"), root("TouchEventHandler"),
            new Root("SEManager", new[] { "SEManager" }, g => filled(g, "SEManager", "AudioResources", 17)),
        };

        // The screen filter sits on the camera itself (ChangeFilter takes it from there), with its material; its colours
        // (GameManager.StageColor: a boss's ChangeFilter fades to profile 0) come from Resources/BossStageColor.
        static void cameraFilter(GameObject camera)
        {
            if (camera.transform.Find("Filter") is Transform old) Object.DestroyImmediate(old.gameObject);
            var filter = camera.AddComponent(type("Filter"));
            set(camera, "Filter", "Materials", new[] { new Material() });
            set(camera, "Filter", "MaterialIndex", 0);
            set(camera, "Filter", "ColorIndex", 0);
            set(camera, "GameCamera", "Filter", filter);
        }

        // BossArea: the boss (its prefab, in the scene), the gate (an area end: an Exit that clears the stage, shown on the
        // win), the first-clear message (OK) and the boss video offer (Yes/No), both hidden until the win.
        static void bossArea(GameObject g, string boss, string category, string scenario)
        {
            set(g, "BossArea", "Category", category);
            set(g, "BossArea", "Scenario", scenario);
            foreach (var n in new[] { "Boss", "Gate" })
                if (g.transform.Find(n) is Transform old) Object.DestroyImmediate(old.gameObject);
            var b = (GameObject)Object.Instantiate(Resources.Load("Enemies/" + boss, typeof(GameObject)), g.transform);
            b.name = "Boss";
            b.transform.position = new Vector3(0f, 96f, 0f);
            // the battle is won when the last form falls (the Old God: EnemyOldGodA, then the EnemyOldGodB it wakes); the
            // last form stands beside the first in the scene (the first one goes when it dies)
            var last = b.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.GetType().Name == "EnemyOldGodB");
            last?.transform.SetParent(g.transform, true);
            set(g, "BossArea", "Boss", last ?? b.GetComponent(type("Enemy")));
            var gate = (GameObject)Object.Instantiate(Resources.Load("BossGate", typeof(GameObject)), g.transform);
            gate.name = "Gate";
            gate.SetActive(false);
            set(g, "BossArea", "Gate", gate);
            prefabs(g, "BossArea", "RIP");
            foreach (var box in new[] { "Message", "BOSSVideoMessage" }) g.transform.Find(box).gameObject.SetActive(false);
            foreach (var (path, id) in new[] { ("Message/Message", 299), ("Message/ButtonOK/Text", 109), ("BOSSVideoMessage/Message", 300),
                ("BOSSVideoMessage/ButtonYes/Text", 107), ("BOSSVideoMessage/ButtonNo/Text", 108) })
                label(g, path, id);
        }
    }
}
