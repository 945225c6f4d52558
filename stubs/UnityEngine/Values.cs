// Stand-in for the Unity engine's value types and math helpers.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

public struct Quaternion
{
    public Vector3 eulerAngles;
    /// <summary>
    /// Euler keeps the three angles as given, unlike Unity, which turns them into a rotation;
    /// reading eulerAngles back here returns the same values, not normalized ones.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) => new() { eulerAngles = new Vector3(x, y, z) };
}

public struct Bounds
{
    public Vector3 center;
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color black => new(0f, 0f, 0f);
    public static Color white => new(1f, 1f, 1f);
    public static Color red => new(1f, 0f, 0f);
    public static Color green => new(0f, 1f, 0f);
    public static Color operator *(Color c, float d) => new(c.r * d, c.g * d, c.b * d, c.a * d);
    public static Color Lerp(Color a, Color b, float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        return new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
    {
        float max = Math.Max(rgb.r, Math.Max(rgb.g, rgb.b)), delta = max - Math.Min(rgb.r, Math.Min(rgb.g, rgb.b));
        V = max;
        S = max > 0f ? delta / max : 0f;
        float hue = delta == 0f ? 0f : max == rgb.r ? (rgb.g - rgb.b) / delta : max == rgb.g ? 2f + (rgb.b - rgb.r) / delta : 4f + (rgb.r - rgb.g) / delta;
        H = (hue / 6f + 1f) % 1f;
    }

    /// <summary>HSV to RGB; V is not clamped, so a value above 1 gives channels above 1.</summary>
    public static Color HSVToRGB(float H, float S, float V)
    {
        float h = H % 1f * 6f, f = h - MathF.Floor(h);
        float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
        return (int)h switch
        {
            0 => new(V, t, p), 1 => new(q, V, p), 2 => new(p, V, t),
            3 => new(p, q, V), 4 => new(t, p, V), _ => new(V, p, q),
        };
    }

    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Exp(float power) => MathF.Exp(power);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
}

public static class LayerMask
{
    private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "piece" };
    public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
}

public static class Shader
{
    private static readonly List<string> properties = new();

    public static int PropertyToID(string name)
    {
        if (!properties.Contains(name)) properties.Add(name);
        return properties.IndexOf(name);
    }
}

public enum KeyCode { None = 0, Slash = 47 }
