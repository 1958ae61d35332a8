// Stand-in for the EasingLerps asset (global static class): EasingLerp(curve, mode, t[, b, c, d]) computes
// the named easing curve. src/ names curves and modes in both enums (e.g. (InOut, Quint), (Quad, EaseInOut),
// (Quint_In, Both_InOut)), so a name from either enum picks the curve and a mode name picks in / in-out.
using System;

public static class EasingLerps
{
    public enum EasingLerpsType { Linear, Quad, Quint_In, InOut }

    public enum EasingInOutType { EaseIn, EaseInOut, Both_InOut, EasingNone, Linear, One, Sine, Cubic, Quart, Quint, Sextic, BackIn, Back_InOut }

    public static float EasingLerp(EasingLerpsType lerpType, EasingInOutType easingType, float t)
        => EasingLerp(lerpType, easingType, t, 0f, 1f, 1f);

    // b: start value, c: change, d: duration; t runs 0..d.
    public static float EasingLerp(EasingLerpsType lerpType, EasingInOutType easingType, float t, float b, float c, float d)
    {
        float x = d == 0 ? 1 : Math.Clamp(t / d, 0f, 1f);
        bool inOut = easingType != EasingInOutType.EaseIn && easingType != EasingInOutType.BackIn;
        Func<float, float> easeIn;
        switch (lerpType)
        {
            case EasingLerpsType.Linear: easeIn = v => v; break;
            case EasingLerpsType.Quad: easeIn = v => v * v; break;
            case EasingLerpsType.Quint_In: easeIn = v => (float)Math.Pow(v, 5); inOut = easingType == EasingInOutType.Both_InOut || easingType == EasingInOutType.EaseInOut; break;
            default: easeIn = curve(easingType); break;
        }
        float y = !inOut ? easeIn(x) : x < 0.5f ? easeIn(2 * x) / 2 : 1 - easeIn(2 - 2 * x) / 2;
        return b + c * y;
    }

    static Func<float, float> curve(EasingInOutType type)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case EasingInOutType.EasingNone: case EasingInOutType.Linear: case EasingInOutType.One: return v => v;
            case EasingInOutType.Sine: return v => 1 - (float)Math.Cos(v * Math.PI / 2);
            case EasingInOutType.Cubic: return v => v * v * v;
            case EasingInOutType.Quart: return v => (float)Math.Pow(v, 4);
            case EasingInOutType.Quint: return v => (float)Math.Pow(v, 5);
            case EasingInOutType.Sextic: return v => (float)Math.Pow(v, 6);
            case EasingInOutType.BackIn: case EasingInOutType.Back_InOut: return v => v * v * ((s + 1) * v - s);
            default: return v => v * v;   // EaseIn / EaseInOut / Both_InOut: quadratic
        }
    }
}
