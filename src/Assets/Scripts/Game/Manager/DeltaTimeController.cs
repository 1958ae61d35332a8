/*
 * Per-type timing lives in three parallel arrays indexed by the enum value: a rate, the frame it
 * was set on, and how many frames it lasts. Reads compare Time.frameCount against that window, so
 * settings expire without any update call.
 */
using UnityEngine;

namespace app.manager
{
    /// <summary>
    /// 種別ごとの時間の進み方。getDeltaTime はフレーム単位（60fps で 1）、getDeltaSec は秒。
    /// setDeltaTime(type, rate, frame) で type の進みを frame フレームの間 rate 倍にする（ヒットストップ・スロー）。
    /// 敵（Enemy）は ENEMY_ATTACK の倍率も受ける。
    /// </summary>
    public static class DeltaTimeController
    {
        public enum Type
        {
            Default,
            /// <summary>
            /// Each alias shares its underlying value, so DEFAULT and Main use the same slot as
            /// Default.
            /// </summary>
            DEFAULT = Default,
            Main = Default,
            Game,
            GAME = Game,
            GameTimeKeeper = Game,
            Field,
            StageUpdate,
            ActorUpdate,
            Event,
            Player,
            Enemy,
            ENEMY_ATTACK,
            UI,
            UISecond,
            Menu,
            USER,
            SYSTEM,
            ALWAYS,
            Unscaled,
            UnscaledWindow,
            Max,
        }

        private const float FrameRate = 60f;

        /// <summary>
        /// The arrays are sized Max+1 so that Max itself is a valid index. Entries start at zero
        /// frames, so every type runs at rate 1 until it is set.
        /// </summary>
        private static readonly float[] rates = new float[(int)Type.Max + 1];
        private static readonly int[] startFrames = new int[(int)Type.Max + 1];
        private static readonly int[] frames = new int[(int)Type.Max + 1];

        /// <summary>その種別だけの倍率（期限切れなら 1）</summary>
        private static float ownRate(Type type)
        {
            var i = (int)type;
            var elapsed = Time.frameCount - startFrames[i];
            // Example: a rate set at frame 100 for 3 frames applies on frames 100 to 102, then
            // falls back to 1.
            return elapsed >= 0 && elapsed < frames[i] ? rates[i] : 1f;
        }

        /// <summary>標準の時間に対する倍率</summary>
        public static float getDeltaRate(Type type)
        {
            var rate = ownRate(type);
            if (type == Type.Enemy)
            {
                // Multiplying lets an ENEMY_ATTACK rate stack with an Enemy rate. Example: 0.5 ×
                // 0.5 = 0.25.
                rate *= ownRate(Type.ENEMY_ATTACK);
            }
            return rate;
        }

        /// <summary>経過秒</summary>
        public static float getDeltaSec(Type type) => Time.deltaTime * getDeltaRate(type);

        /// <summary>経過フレーム数（UISecond も: Filter の色変更の長さは ChangeFilter がフレームで渡す）</summary>
        public static float getDeltaTime(Type type) => getDeltaSec(type) * FrameRate;

        public static float getDeltaTime() => getDeltaTime(Type.Default);

        /// <summary>type の進みを frame フレームの間 rate 倍にする</summary>
        public static void setDeltaTime(Type type, float rate, float frame)
        {
            var i = (int)type;
            rates[i] = rate;
            startFrames[i] = Time.frameCount;
            // The length is rounded up, so 2.5 frames lasts 3. A new call replaces any active
            // setting for the same type.
            frames[i] = Mathf.CeilToInt(frame);
        }
    }
}
