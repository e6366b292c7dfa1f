using UnityEngine;

// The sword prefab and the sword's art assets, made as Unity assets would be: blank placeholder cubes.
public static partial class ForgeScene
{
    static Mesh cube;

    static partial void BuildSword(SceneContext c)
    {
        c.Room.swordPrefab = CreateSwordPrefab();
        Resources.Register("Forge/SwordEvolution", CreateEvolutionSet());
        // Placeholder shaders for the sword's fever rainbow and its evolution dissolve.
        Resources.Register("Forge/FeverRainbow", Shader.Find("Forge/FeverRainbow"));
        Resources.Register("Forge/SwordMetamorphosis", Shader.Find("Forge/SwordMetamorphosis"));
    }

    // The sword lies along local x, pommel at -0.5 and tip at +0.7: a body with one box collider, the
    // plain blade `steel` and the sword's components.
    public static ForgeSword CreateSwordPrefab()
    {
        var root = new GameObject("Sword");
        // Built inactive so that no Awake runs on the prefab itself.
        root.SetActive(false);
        var box = root.AddComponent<BoxCollider>();
        box.center = new Vector3(.1f, 0, 0);
        box.size = new Vector3(1.2f, .08f, .03f);
        var sword = root.AddComponent<ForgeSword>();
        sword.body = root.AddComponent<Rigidbody>();
        sword.steel = Part("Blade", root.transform, new Vector3(.1f, 0, 0), new Vector3(1.2f, .07f, .012f), Paint(new Color(.62f, .64f, .66f)));
        root.AddComponent<ForgeSwordEvolution>();
        root.AddComponent<ForgeSwordVisual>();
        root.AddComponent<ForgeScrapVisual>();
        root.AddComponent<ForgeSwordPickShape>();
        root.AddComponent<ForgeSwordMetamorphosis>();
        Object.MarkAsAsset(root);
        root.SetActive(true);
        return sword;
    }

    // One model per ordinary id (1 stays empty: the plain blade) and eleven per special family. A
    // model is "Visual/Body" (the blade, which the pick shape uses) beside a guard and a grip.
    public static ForgeSwordEvolutionSet CreateEvolutionSet()
    {
        var set = ScriptableObject.CreateInstance<ForgeSwordEvolutionSet>();
        set.swordPrefabs = new GameObject[46];
        for (int p = 0; p < 3; p++)
            for (int b = 0; b < 2; b++)
                for (int stage = 1; stage <= 10; stage++)
                {
                    int id = ForgeSwordEvolution.ResolveId(stage * 2, p, b);
                    if (set.swordPrefabs[id] == null)
                        set.swordPrefabs[id] = Model("Sword model " + id, stage, Color.HSVToRGB((stage < 5 ? 0 : p * 2 + b + 1) / 7f, .35f, .8f));
                }
        set.worldTreePrefabs = Family("World tree model ", new Color(.35f, .6f, .25f));
        set.seafoodPrefabs = Family("Seafood model ", new Color(.3f, .55f, .8f));
        set.funeraryPrefabs = Family("Funerary model ", new Color(.35f, .3f, .4f));
        return set;
    }

    static GameObject[] Family(string name, Color color)
    {
        var models = new GameObject[11];
        for (int i = 0; i < 11; i++) models[i] = Model(name + i, i, color);
        return models;
    }

    // The blade grows longer and wider with the stage (0..10).
    static GameObject Model(string name, int stage, Color color)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var visual = SceneContext.Empty("Visual", root.transform, Vector3.zero);
        var metal = Paint(color);
        float length = .9f + stage * .04f;
        Part("Body", visual, new Vector3(-.1f + length / 2, 0, 0), new Vector3(length, .06f + stage * .008f, .014f), metal);
        Part("Guard", visual, new Vector3(-.12f, 0, 0), new Vector3(.04f, .2f + stage * .01f, .04f), metal);
        Part("Grip", visual, new Vector3(-.3f, 0, 0), new Vector3(.36f, .035f, .035f), metal);
        Object.MarkAsAsset(root);
        root.SetActive(true);
        return root;
    }

    // A collider-free cube: the sword's colliders are its own, never its art's.
    static Renderer Part(string name, Transform parent, Vector3 localPosition, Vector3 size, Material material)
    {
        if (!cube)
        {
            var probe = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube = probe.GetComponent<MeshFilter>().sharedMesh;
            probe.SetActive(false);
            Object.Destroy(probe);
        }
        var part = SceneContext.Empty(name, parent, localPosition).gameObject;
        part.transform.localScale = size;
        part.AddComponent<MeshFilter>().sharedMesh = cube;
        var renderer = part.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    static Material Paint(Color color)
    {
        var material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        material.SetColor("_BaseColor", color);
        return material;
    }
}
