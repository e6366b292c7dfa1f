using UnityEngine;

// Builds the forge scene in code, as Unity would load it from the scene file: one plain room with blank
// placeholder art. Each area of the scene is built by its own partial method (host/Scene.<Area>.cs).
public static partial class ForgeScene
{
    public static ForgeRoom Build()
    {
        var c = new SceneContext();
        BuildShell(c);
        BuildRules(c);
        BuildSword(c);
        BuildStations(c);
        BuildAnvil(c);
        BuildDragon(c);
        BuildLabels(c);
        return c.Room;
    }

    static partial void BuildRules(SceneContext c);
    static partial void BuildSword(SceneContext c);
    static partial void BuildStations(SceneContext c);
    static partial void BuildAnvil(SceneContext c);
    static partial void BuildDragon(SceneContext c);
    static partial void BuildLabels(SceneContext c);

    // The room itself: floor, walls and the empty anchors each area builds under.
    static void BuildShell(SceneContext c)
    {
        c.RoomObject = new GameObject("Forge room");
        c.Room = c.RoomObject.AddComponent<ForgeRoom>();
        SceneContext.Box("Foundation", null, new Vector3(0, -.1f, 0), new Vector3(14, .2f, 14));
        SceneContext.Box("North wall", null, new Vector3(0, 2, 7.1f), new Vector3(14, 4, .2f));
        SceneContext.Box("South wall", null, new Vector3(0, 2, -7.1f), new Vector3(14, 4, .2f));
        SceneContext.Box("East wall", null, new Vector3(7.1f, 2, 0), new Vector3(.2f, 4, 14));
        SceneContext.Box("West wall", null, new Vector3(-7.1f, 2, 0), new Vector3(.2f, 4, 14));
        c.Spawn = SceneContext.Empty("Player spawn", null, new Vector3(0, 0, -3.5f));
        c.Anvil = SceneContext.Empty("Anvil area", null, Vector3.zero);
        c.Furnace = SceneContext.Empty("Furnace area", null, new Vector3(-3.2f, 0, 1.5f), Quaternion.Euler(0, -90, 0));
        c.Window = SceneContext.Empty("Tribute area", null, new Vector3(0, 0, 6));
        c.Dragon = SceneContext.Empty("Dragon area", null, new Vector3(0, 0, 6.5f));
        c.Bell = SceneContext.Empty("Bell area", null, new Vector3(2.2f, 0, 5.6f));
        c.Hatch = SceneContext.Empty("Hatch area", null, new Vector3(-2.2f, 0, 6.2f));
        c.Vending = SceneContext.Empty("Vending area", null, new Vector3(5.6f, 0, 0), Quaternion.Euler(0, 90, 0));
        c.Shelf = SceneContext.Empty("Shelf area", null, new Vector3(-5.6f, 0, -1.5f), Quaternion.Euler(0, -90, 0));
        c.Rack = SceneContext.Empty("Rack area", null, new Vector3(3.5f, 0, -5.6f), Quaternion.Euler(0, 180, 0));
        c.Merchant = SceneContext.Empty("Merchant area", null, new Vector3(-3.8f, 0, -5), Quaternion.Euler(0, 180, 0));
        c.Boards = SceneContext.Empty("Boards area", null, new Vector3(1.6f, 0, .8f));
    }
}

// What the area builders share: the room, its anchors (empty transforms placed in the room; an area's
// "front" is the anchor's -forward, toward the room centre) and small builders for placeholder art.
public sealed class SceneContext
{
    public GameObject RoomObject;
    public ForgeRoom Room;
    public Transform Spawn, Anvil, Furnace, Window, Dragon, Bell, Hatch, Vending, Shelf, Rack, Merchant, Boards;

    public static Transform Empty(string name, Transform parent, Vector3 localPosition, Quaternion? localRotation = null)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        t.localRotation = localRotation ?? Quaternion.identity;
        return t;
    }

    // A blank cube with a BoxCollider, sized by its scale.
    public static GameObject Box(string name, Transform parent, Vector3 localPosition, Vector3 size)
    {
        var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.name = name;
        box.transform.SetParent(parent, false);
        box.transform.localPosition = localPosition;
        box.transform.localScale = size;
        return box;
    }

    public static TextMesh Text(string name, Transform parent, Vector3 localPosition, string text, float characterSize = .02f)
    {
        var t = Empty(name, parent, localPosition).gameObject.AddComponent<TextMesh>();
        t.text = text;
        t.characterSize = characterSize;
        return t;
    }
}
