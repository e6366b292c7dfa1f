using UnityEngine;

// Keeps the room's interface font and the scene's text meshes on the current language's font.
public sealed class ForgeLanguageFonts : MonoBehaviour
{
    ForgeRoom room;

    public void Initialize(ForgeRoom owner)
    {
        room = owner;
        ForgeLocalization.Changed += Apply;
        Apply();
    }

    void OnDestroy() { ForgeLocalization.Changed -= Apply; }

    void Apply()
    {
        Font font = ForgeLocalization.CurrentFont;
        if (!font) return;
        room.interfaceFont = font;
        foreach (var text in FindObjectsByType<TextMesh>(FindObjectsInactive.Include)) text.font = font;
    }
}
