using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the returned instances of one prefab, inactive under the pool's own object, and hands
/// them out again before copying the prefab.
/// </summary>
public class ObjectPool : MonoBehaviour {

	private PooledObject prefab;
	private List<PooledObject> availableObjects = new List<PooledObject>();

	public static ObjectPool GetPool(PooledObject prefab)
	{
		GameObject obj = new GameObject(prefab.name + " Pool");
		ObjectPool pool = obj.AddComponent<ObjectPool>();
		pool.prefab = prefab;
		return pool;
	}

	public PooledObject GetObject(Transform parent)
	{
		PooledObject obj;
		int lastAvailableIndex = availableObjects.Count - 1;
		if(lastAvailableIndex >= 0)
		{
			obj = availableObjects[lastAvailableIndex];
			availableObjects.RemoveAt(lastAvailableIndex);
			obj.transform.parent = parent;
		}
		else
		{
			obj = Instantiate(prefab, parent);
			obj.name = prefab.name;
		}

		// Placed like NGUITools.AddChild places a child, then switched on.
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;
		obj.gameObject.SetActive(true);
		return obj;
	}

	public void AddObject(PooledObject obj)
	{
		obj.gameObject.SetActive(false);
		obj.transform.parent = transform;
		availableObjects.Add(obj);
	}

	/// <summary>
	/// Destroys the kept instances; instances still in use come back later and are kept again.
	/// </summary>
	public void ClearPool()
	{
		foreach(PooledObject obj in availableObjects)
		{
			Destroy(obj.gameObject);
		}
		availableObjects.Clear();
	}
}
