// Stand-in for the game's Localization: English texts by key, put in place of $key tokens.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance { get; } = new();
    private readonly Dictionary<string, string> m_translations = new();

    internal void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>Replaces each $key token that has a text.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.GetValueOrDefault(m.Groups[1].Value, m.Value));

    /// <summary>Localizes the text, then puts the words in place of $1, $2, ...</summary>
    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = 0; i < words.Length; i++) text = text.Replace("$" + (i + 1), words[i]);
        return text;
    }
}
