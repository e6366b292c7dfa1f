/*
 * Keeps a fixed pool of 27 collider-less cubes that Emit launches nine at a time as break shards.
 * Update moves each live shard along a falling arc and hides it after 1.25 s. Shards are never
 * created or destroyed after Initialize.
 */
using UnityEngine;

// Pre-created and recycled; even a rare break never turns a punch into an allocation.
public sealed class ForgeBreakFragments : MonoBehaviour
{
    Transform[] pieces = new Transform[27];
    Vector3[] velocity = new Vector3[27];
    Vector3[] spin = new Vector3[27];
    float[] age = new float[27];
    int cursor;

    public void Initialize(Material material)
    {
        for (int index = 0; index < pieces.Length; index++)
        {
            var piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
            piece.name = "Transient steel shard";
            piece.transform.SetParent(transform, false);
            Destroy(piece.GetComponent<Collider>());
            if (material) piece.GetComponent<Renderer>().sharedMaterial = material;
            pieces[index] = piece.transform;
            // An age of 2 is past the 1.25 s lifetime, so Update skips the piece until Emit
            // revives it.
            age[index] = 2f;
            piece.SetActive(false);
        }
    }

    public void Emit(Vector3 origin)
    {
        for (int n = 0; n < 9; n++)
        {
            // Takes nine consecutive slots. A fourth burst reuses the slots of the first, even if
            // those shards are still flying.
            int i = cursor++ % pieces.Length;
            var piece = pieces[i];
            if (!piece) continue;
            // n − 4 runs from −4 to 4, which spreads the shards across about ±0.128 along x.
            piece.SetPositionAndRotation(origin + new Vector3((n - 4) * .032f, .025f, 0), Quaternion.identity);
            piece.localScale = new Vector3(.055f, .013f, .02f + (n % 3) * .014f);
            velocity[i] = new Vector3((n - 4) * .17f, 1.3f + (n % 3) * .3f, (n % 2 == 0 ? 1 : -1) * .3f);
            spin[i] = new Vector3(n + 1, 3, 5 - n) * 57.29578f;
            age[i] = 0;
            piece.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        float dt = Time.deltaTime;
        for (int index = 0; index < pieces.Length; index++)
        {
            if (age[index] >= 1.25f || !pieces[index]) continue;
            age[index] += dt;
            var piece = pieces[index];
            if (age[index] >= 1.25f)
            {
                piece.gameObject.SetActive(false);
                continue;
            }
            // Applies the constant-acceleration displacement using the velocity from before this
            // step's gravity update.
            piece.position += velocity[index] * dt + Physics.gravity * (.5f * dt * dt);
            velocity[index] += Physics.gravity * dt;
            piece.Rotate(spin[index] * dt, Space.World);
        }
    }
}
