// Stand-in for iTween: only PutOnPath, which places an object on a path of points at a fraction of the path's
// length (straight lines between the points).
using System;
using UnityEngine;

public class iTween
{
	public static void PutOnPath(GameObject target, Transform[] path, float percent)
	{
		float total = 0f;
		for (int i = 1; i < path.Length; i++)
			total += Distance(path[i - 1].position, path[i].position);
		float left = Math.Clamp(percent, 0f, 1f) * total;
		Vector3 at = path[0].position;
		for (int i = 1; i < path.Length; i++)
		{
			Vector3 a = path[i - 1].position, b = path[i].position;
			float segment = Distance(a, b);
			if (left <= segment || i == path.Length - 1)
			{
				float t = segment > 0f ? Math.Min(left / segment, 1f) : 1f;
				at = new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
				break;
			}
			left -= segment;
		}
		target.transform.position = at;
	}

	static float Distance(Vector3 a, Vector3 b)
	{
		float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
		return (float)Math.Sqrt(x * x + y * y + z * z);
	}
}
