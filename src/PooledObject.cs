using UnityEngine;

/// <summary>
/// Base for objects handed out by an ObjectPool. Called on a prefab, GetPooledInstance gives an
/// active instance under the given parent, reusing one returned earlier or else a new copy of
/// the prefab, and runs ResetState on it as its per-use init. ReturnToPool deactivates the
/// instance and keeps it for the next call.
/// </summary>
public class PooledObject : MonoBehaviour {

	// On a prefab: the pool of its instances. On an instance: the pool it goes back to.
	private ObjectPool pool;

	public T GetPooledInstance<T>(Transform parent) where T : PooledObject
	{
		if(pool == null)
		{
			pool = ObjectPool.GetPool(this);
		}
		T instance = (T)pool.GetObject(parent);
		instance.pool = pool;
		// The instance is active before ResetState, so overrides can start coroutines.
		instance.ResetState();
		return instance;
	}

	protected virtual void ResetState()
	{
	}

	public virtual void ReturnToPool()
	{
		if(pool != null)
		{
			pool.AddObject(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
