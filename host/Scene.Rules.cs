using UnityEngine;

// The rules' share of the scene: the enhancement balance asset the room draws its grade cap and values from.
public static partial class ForgeScene
{
    static partial void BuildRules(SceneContext c)
    {
        c.Room.enhancementBalance = ScriptableObject.CreateInstance<ForgeEnhancementBalance>();
    }
}
