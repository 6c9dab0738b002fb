// Stand-in for the HSBColor script (Unify community): a colour as hue, saturation, brightness and alpha, each 0..1,
// converted from and to UnityEngine.Color and blended in that space.
using UnityEngine;

public struct HSBColor
{
    /// <summary>
    /// Unify's script has public h, s, b and a fields and public constructors; here both are
    /// private, so values come only from FromColor.
    /// </summary>
    float h, s, b, a;

    HSBColor(float h, float s, float b, float a)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;
        float hue = 0f;
        if (delta > 0f)
        {
            if (max == color.r)
                hue = (color.g - color.b) / delta;
            else if (max == color.g)
                hue = (color.b - color.r) / delta + 2f;
            else
                hue = (color.r - color.g) / delta + 4f;
            hue = Mathf.Repeat(hue / 6f, 1f);
        }
        return new HSBColor(hue, max > 0f ? delta / max : 0f, max, color.a);
    }

    public Color ToColor()
    {
        float sector = Mathf.Repeat(h, 1f) * 6f;
        int i = Mathf.FloorToInt(sector) % 6;
        float f = sector - Mathf.Floor(sector);
        float p = b * (1f - s), q = b * (1f - s * f), t = b * (1f - s * (1f - f));
        switch (i)
        {
            case 0: return new Color(b, t, p, a);
            case 1: return new Color(q, b, p, a);
            case 2: return new Color(p, b, t, a);
            case 3: return new Color(p, q, b, a);
            case 4: return new Color(t, p, b, a);
            default: return new Color(b, p, q, a);
        }
    }

    // Hue goes the shorter way round; a grey end (no saturation) takes the other end's hue.
    public static HSBColor Lerp(HSBColor from, HSBColor to, float t)
    {
        t = Mathf.Clamp01(t);
        float h0 = from.s > 0f ? from.h : to.h, h1 = to.s > 0f ? to.h : from.h;
        float dh = h1 - h0;
        if (dh > 0.5f)
            dh -= 1f;
        else if (dh < -0.5f)
            dh += 1f;
        return new HSBColor(Mathf.Repeat(h0 + dh * t, 1f), Mathf.Lerp(from.s, to.s, t), Mathf.Lerp(from.b, to.b, t), Mathf.Lerp(from.a, to.a, t));
    }
}
