/*
 * Hit-tests a ray against the local bounding boxes of the current model's mesh renderers. Those
 * renderers are re-collected whenever the evolution model changes. It reports the nearest hit
 * closer than the given limit.
 */
using UnityEngine;

/// <summary>Composite visible shape used only at the Forge raycast boundary.
/// It never changes the sword's collider, root transform or gameplay state.</summary>
public sealed class ForgeSwordPickShape : MonoBehaviour
{
	private ForgeSword sword;
	private GameObject model;
	private MeshRenderer[] parts;

	private void Awake()
	{
		sword = GetComponent<ForgeSword>();
	}

	public bool Raycast(Ray ray, float limit, out float distance)
	{
		distance = limit;
		GameObject current = sword.Evolution ? sword.Evolution.Current : null;
		if (current != model || parts == null)
		{
			model = current;
			// With no current model, the sword's own hierarchy is searched; otherwise only
			// Visual/Body is searched, or the whole model when that child is missing.
			Transform body = model ? model.transform.Find("Visual/Body") : transform;
			if (!body) body = model.transform;
			parts = body.GetComponentsInChildren<MeshRenderer>();
		}

		bool hit = false;
		for (int i = 0; i < parts.Length; i++)
		{
			MeshRenderer part = parts[i];
			if (!part || !part.enabled || !part.gameObject.activeInHierarchy) continue;
			Matrix4x4 mapping = part.transform.worldToLocalMatrix;
			Vector3 origin = mapping.MultiplyPoint3x4(ray.origin);
			Vector3 vector = mapping.MultiplyVector(ray.direction);
			float scale = vector.magnitude;
			if (scale < 0.000001f) continue;
			if (part.localBounds.IntersectRay(new Ray(origin, vector / scale), out float localDistance))
			{
				// Dividing by the direction's local length converts back to world units. For
				// example, under a uniform scale of 2 the local direction has length 0.5, so a
				// local hit at 1 is a world hit at 2.
				float worldDistance = localDistance / scale;
				if (worldDistance < 0f || worldDistance >= distance) continue;
				distance = worldDistance;
				hit = true;
			}
		}
		return hit;
	}
}
