// Stand-in for the Unity engine's meshes, renderers, colliders, canvases, materials and textures:
// they hold what is set on them, except pixels: nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine;

public class Mesh : Object
{
    public Bounds bounds;
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class Renderer : Component { }

public class MeshRenderer : Renderer
{
    public Material sharedMaterial;
}

public class Collider : Component { }

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size;
}

public class LODGroup : Component { }

public enum RenderMode { WorldSpace = 2 }

public class Canvas : Behaviour
{
    public RenderMode renderMode;
}

public class Material : Object
{
    private Dictionary<string, Color> colors = new();
    public Color color;
    public Texture mainTexture;
    public Vector2 mainTextureScale;

    internal Material(string name) { this.name = name; }

    public Material(Material source)
    {
        name = source.name;
        color = source.color;
        mainTexture = source.mainTexture;
        mainTextureScale = source.mainTextureScale;
        colors = new(source.colors);
    }

    public void SetColor(string name, Color value) => colors[name] = value;

    public Color GetColor(string name) => colors.GetValueOrDefault(name);
}

public class Texture : Object { }

public enum TextureFormat { RGBA32 = 4 }

public enum TextureWrapMode { Clamp = 1 }

public enum FilterMode { Bilinear = 1 }

public class Texture2D : Texture
{
    public TextureWrapMode wrapMode;
    public FilterMode filterMode;

    /// <summary>
    /// Width, height, format and mip flag are dropped here, and SetPixels and Apply do nothing,
    /// whereas Unity's Texture2D keeps its size and stores the pixels.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

    public void SetPixels(Color[] colors) { }

    public void Apply() { }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}
