// Stand-in for the plugin's missing string helper class h.
// It decodes nothing: a(text, key) hands back the text it is given, so every hidden string is empty here.

/// <summary>
/// Stand-in for the missing hidden-string helper
/// </summary>
internal static class h
{
    /// <summary>
    /// Returns the given text as it is; the hidden value is not decoded
    /// </summary>
    public static string a(string text, int key) => text;
}
