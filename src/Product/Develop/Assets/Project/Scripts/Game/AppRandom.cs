using System;

namespace app
{
    /// <summary>
    /// 乱数。stageRandom/itemRandom はフロアの種で作り直され（同じ種なら同じマップ・同じ宝箱）、freeRandom は演出用。
    /// </summary>
    public static class AppRandom
    {
        public static Random freeRandom { get; set; } = new Random();
        public static Random stageRandom { get; set; } = new Random();
        public static Random itemRandom { get; set; } = new Random();

        /// <summary>[min, max) の整数</summary>
        public static int range(Random r, int min, int max) => max <= min ? min : r.Next(min, max);

        /// <summary>[min, max) の実数</summary>
        public static float range(Random r, float min, float max) => min + (float)r.NextDouble() * (max - min);

        /// <summary>確率 rate (0..1) で true</summary>
        public static bool check(Random r, float rate) => r.NextDouble() < rate;

        /// <summary>ステージ生成用の乱数で確率 rate の判定</summary>
        public static bool check(float rate) => check(stageRandom, rate);
    }
}
