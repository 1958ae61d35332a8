// ゲーム全体で共有する定義。`using GameDef;` でも `GameDef.Difficulty` でも使えるよう名前空間にしている。
namespace GameDef
{
    /// <summary>
    /// 難易度（セーブに Int16 で書く）。別名は同じ段階を指す。
    /// Normal..SuperHard は 0..3: ステージ選択の難易度タブ（GUIStageSelectWindow.Buttons[(int)difficulty]）の順。
    /// </summary>
    public enum Difficulty
    {
        /// <summary>
        /// Values are saved as Int16, so reordering or inserting members changes what existing
        /// saves load as.
        /// </summary>
        Normal,
        Hard,
        VeryHard,
        SuperHard,
        /// <summary>
        /// Easy is 4, after SuperHard and outside the tab indices 0 to 3.
        /// </summary>
        Easy,
        /// <summary>段階の数（配列の大きさ）</summary>
        Max,

        /// <summary>
        /// The aliases come after Max, so they add no new step. Each one equals an existing value.
        /// </summary>
        Veryhard = VeryHard,
        VH = VeryHard,
        Expert = VeryHard,
        UH = SuperHard,
        Extra = SuperHard,
        Lunatic = SuperHard,
        Maniac = SuperHard,
        Cosmos = SuperHard,
    }

    /// <summary>
    /// ステージ選択の行（0..9）。各行をそのボスの名で呼ぶ。シナリオ順。
    /// </summary>
    public enum StageType
    {
        CaveBoss,
        ForestBoss,
        MarbleBoss,
        MaskarianBoss,
        MysteryBoss,
        DarkOneBoss,
        ColossBoss,
        SandBossManiac,
        SanctuaryBoss,
    }

    /// <summary>
    /// ステージ名。ボス戦はシーン名そのもので、各ダンジョンの次の値（+1）がそのボス。
    /// 通常ステージは MainScene で Stages\名前\名前 のデータを読む。
    /// </summary>
    public enum StageName
    {
        /// <summary>
        /// Example: Cave is 1 and CaveBoss is 2, and Sanctuary is 17 and SanctuaryBoss is 18.
        /// Tutorial, Arena and BossRotwolf are outside that pairing.
        /// </summary>
        Tutorial,
        Cave,
        CaveBoss,
        Forest,
        ForestBoss,
        Swamp,
        SwampBoss,
        Ruin,
        RuinBoss,
        Sea,
        SeaBoss,
        Volcano,
        VolcanoBoss,
        Castle,
        CastleBoss,
        IceCave,
        IceCaveBoss,
        Sanctuary,
        SanctuaryBoss,
        Arena,
        BossRotwolf,
    }
}
