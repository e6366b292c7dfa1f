using UnityEngine;

// The room's ambient mood: a warm fill light over the forge that cools and dims while the ghost merchant is present.
public sealed class ForgeVisualAtmosphere : MonoBehaviour
{
    static readonly Color Warm = new Color(1f, .62f, .36f), Cold = new Color(.45f, .6f, 1f);
    const float Intensity = 1.4f;
    ForgeRoom room;
    Light fill;

    public void Initialize(ForgeRoom owner)
    {
        room = owner;
        var lamp = new GameObject("Forge ambience light");
        lamp.transform.SetParent(room.transform, false);
        lamp.transform.localPosition = new Vector3(0, 3.4f, 0);
        fill = lamp.AddComponent<Light>();
        fill.type = LightType.Point; fill.range = 14; fill.color = Warm; fill.intensity = Intensity;
    }

    void Update()
    {
        float ghost = room.merchant ? room.merchant.Presence : 0;
        fill.color = Color.Lerp(Warm, Cold, ghost);
        fill.intensity = Intensity * Mathf.Lerp(1, .45f, ghost);
    }
}
