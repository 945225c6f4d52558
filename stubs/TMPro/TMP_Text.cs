// Stand-in for TextMesh Pro: text labels and fonts. Auto-sizing takes a plain width per character.
using System.Linq;
using UnityEngine;

namespace TMPro;

public enum FontStyles { Bold = 1 }

public enum TextAlignmentOptions { Center = 514 }

public enum TextWrappingModes { NoWrap = 0 }

public enum TextOverflowModes { Overflow = 0 }

public class TMP_FontAsset : Object
{
    private string characters = "";
    public Texture2D atlasTexture { get; private set; } = new(64, 64, TextureFormat.RGBA32, false);

    /// <summary>Adds the missing characters to the font; doing so gives it a new atlas texture object.</summary>
    public bool TryAddCharacters(string characters, bool includeFontFeatures)
    {
        var missing = characters.Where(c => !this.characters.Contains(c)).ToArray();
        if (missing.Length == 0) return true;
        this.characters += new string(missing);
        atlasTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        return true;
    }
}

public class TMP_Text : Behaviour
{
    /// <summary>The width of one character, as a share of the font size.</summary>
    private const float CharacterWidth = 0.6f;

    public string text = "";
    public TMP_FontAsset font;
    public Material fontSharedMaterial;
    public float fontSize = 36f;
    public float fontSizeMin;
    public float fontSizeMax;
    public bool enableAutoSizing;
    public FontStyles fontStyle;
    public TextAlignmentOptions alignment;
    public TextWrappingModes textWrappingMode;
    public TextOverflowModes overflowMode;
    public Color color = Color.white;

    /// <summary>With auto-sizing, shrinks the font size (not below the minimum) until the text fits its rect's width.</summary>
    public void ForceMeshUpdate()
    {
        if (!enableAutoSizing || text.Length == 0) return;
        float fits = ((RectTransform)transform).sizeDelta.x / (text.Length * CharacterWidth);
        if (fits < fontSize) fontSize = System.Math.Max(fontSizeMin, fits);
    }
}

public class TextMeshProUGUI : TMP_Text { }
