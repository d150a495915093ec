/*
 * Reuses instantiated copies of a prefab as pooled objects, so objects are recycled rather than
 * created and destroyed. Each pool instantiates a batch under a holder transform and deactivates
 * it, and it grows by `increment` when nothing is free. ObjectPool and ObjectPoolTyped keep only
 * the idle objects in a list: Get pops the last one and activates it, and Store deactivates an
 * object, reparents it and pushes it back. ObjectPoolFixed and ObjectPoolFixedTyped keep every
 * object they create and treat an inactive object as free, so callers return objects by
 * deactivating them or by calling DeactivateAll.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolTyped<T>
{
	public GameObject pooledObject;
	/// <summary>
	/// Parallel to pooledObjectsGO: index i of each list refers to the same instance, so both lists
	/// must always be added to and removed from together.
	/// </summary>
	List<T> pooledObjectsScript;
	List<GameObject> pooledObjectsGO;
	int increment;
	Transform objectPoolHolder;
	int idCounter;
	
	public ObjectPoolTyped(int initialSize, int increment, GameObject pooledObject, Transform objectPoolHolder)
	{
		idCounter = 0;
		this.pooledObject = pooledObject;
		this.increment = increment;
		pooledObjectsScript = new List<T>();
		pooledObjectsGO = new List<GameObject>();
		pooledObject.GetComponent<T>();
		this.objectPoolHolder = objectPoolHolder;
		
		CreateObjectsInPool(initialSize);
	}
	
	private void CreateObjectsInPool(int size)
	{
		for(int i = 0; i < size; i++)
		{
			GameObject newGO = GameObject.Instantiate(pooledObject, objectPoolHolder);
			// Appends a running id to the clone's name; the counter returns to 0 once it passes
			// 10000 at the end of a batch.
			newGO.name  = newGO.name + "_" + idCounter.ToString();
			idCounter++;
			newGO.transform.SetParent(objectPoolHolder);
			newGO.SetActive(false);
			pooledObjectsScript.Add(newGO.GetComponent<T>());
			pooledObjectsGO.Add(newGO);
		}
		
		if(idCounter > 10000)
		{
			idCounter = 0;
		}
	}
	
	public T GetPooledObject()
	{
		if(pooledObjectsGO.Count == 0)
			CreateObjectsInPool(increment);
		
		// Takes the last idle entry, so the most recently stored object is handed out first, and
		// removing the last element shifts no other element.
		int i = pooledObjectsGO.Count - 1;
		
		pooledObjectsGO[i].SetActive(true);
		pooledObjectsGO.RemoveAt(i);
		T objScript = pooledObjectsScript[i];
		pooledObjectsScript.RemoveAt(i);
		
		
		return objScript;
	}

	public void StorePooledObject(T objScript, GameObject objGO)
	{
		objGO.SetActive(false);
		// The false argument keeps the object's local transform values, so it does not keep its
		// world position when it moves under the holder.
		objGO.transform.SetParent(objectPoolHolder, false);

		pooledObjectsGO.Add(objGO);
		pooledObjectsScript.Add(objScript);
	}
}

public class ObjectPool
{
	public GameObject pooledObject;
	List<GameObject> pooledObjects;
	int increment;
	Transform objectPoolHolder;
	
	public ObjectPool(int initialSize, int increment, GameObject pooledObject, Transform objectPoolHolder)
    {
        this.pooledObject = pooledObject;
        this.increment = increment;
        pooledObjects = new List<GameObject>();
        this.objectPoolHolder = objectPoolHolder;
        
        CreateObjectsInPool(initialSize);
    }
    
    private void CreateObjectsInPool(int size)
    {
        for(int i = 0; i < size; i++)
        {
            GameObject newGO = GameObject.Instantiate(pooledObject, objectPoolHolder);
			newGO.transform.SetParent(objectPoolHolder, false);
            newGO.SetActive(false);
            pooledObjects.Add(newGO);
        }
    }
    
    public GameObject GetPooledObject()
    {
        if(pooledObjects.Count == 0)
            CreateObjectsInPool(increment);
        
        int i = pooledObjects.Count - 1;
        
        GameObject objGO = pooledObjects[i];
        objGO.SetActive(true);
        pooledObjects.RemoveAt(i);
        
        return objGO;
    }

	public void StorePooledObject(GameObject objGO)
	{
		objGO.SetActive(false);
		objGO.transform.SetParent(objectPoolHolder, false);
		pooledObjects.Add(objGO);
	}
}

public class ObjectPoolFixed
{
	public GameObject pooledObject;
	List<GameObject> pooledObjectsGO;
	int increment;
	Transform objectPoolHolder;
	
	public ObjectPoolFixed(int initialSize, int increment, GameObject pooledObject, Transform objectPoolHolder)
    {
        this.pooledObject = pooledObject;
        this.increment = increment;
        pooledObjectsGO = new List<GameObject>();
        this.objectPoolHolder = objectPoolHolder;
        
        CreateObjectsInPool(initialSize);
    }
    
    private void CreateObjectsInPool(int size)
    {
        for(int i = 0; i < size; i++)
        {
            GameObject newGO = GameObject.Instantiate(pooledObject, objectPoolHolder);
			newGO.transform.SetParent(objectPoolHolder);
            newGO.SetActive(false);
            pooledObjectsGO.Add(newGO);
        }
    }

    public GameObject GetPooledObject()
    {
        int index = -1;

        // Linear scan for the first inactive object; any object the caller deactivated is reused,
        // because nothing is ever removed from the list.
        for(int i = 0; i < pooledObjectsGO.Count; i++)
        {
            if(pooledObjectsGO[i].activeSelf == false)
            {
                index = i;
                break;
            }
        }

        // The first object of the new batch lands at the old Count, so that index is recorded
        // before growing the pool.
        if(index == -1)
        {
            index = pooledObjectsGO.Count;
            CreateObjectsInPool(increment);
        }
        
        pooledObjectsGO[index].SetActive(true);
        
        return pooledObjectsGO[index];
    }

    /// <summary>
    /// Returns every object to the pool at once, since availability is judged only by activeSelf.
    /// </summary>
    public void DeactivateAll()
    {
    	for(int i = 0; i < pooledObjectsGO.Count; i++)
        {
        	pooledObjectsGO[i].SetActive(false);
        }
    }
}

public class ObjectPoolFixedTyped<T>
{
	public GameObject pooledObject;
	List<GameObject> pooledObjectsGO;
	/// <summary>
	/// Parallel to pooledObjectsGO, so the component at index i belongs to the GameObject at index
	/// i.
	/// </summary>
	List<T> pooledObjectsScript;
	int increment;
	Transform objectPoolHolder;
	
	public ObjectPoolFixedTyped(int initialSize, int increment, GameObject pooledObject, Transform objectPoolHolder)
    {
        this.pooledObject = pooledObject;
        this.increment = increment;
        pooledObject.GetComponent<T>();
        pooledObjectsGO = new List<GameObject>();
        pooledObjectsScript = new List<T>();
        this.objectPoolHolder = objectPoolHolder;
        
        CreateObjectsInPool(initialSize);
    }
    
    private void CreateObjectsInPool(int size)
    {
        for(int i = 0; i < size; i++)
        {
            GameObject newGO = GameObject.Instantiate(pooledObject, objectPoolHolder);
			newGO.transform.SetParent(objectPoolHolder);
            newGO.SetActive(false);
            pooledObjectsGO.Add(newGO);
            pooledObjectsScript.Add(newGO.GetComponent<T>());
        }
    }
    
    public T GetPooledObject()
    {
        int index = -1;

        for(int i = 0; i < pooledObjectsGO.Count; i++)
        {
            if(pooledObjectsGO[i].activeSelf == false)
            {
                index = i;
                break;
            }
        }

        if(index == -1)
        {
            index = pooledObjectsGO.Count;
            CreateObjectsInPool(increment);
        }
        
        pooledObjectsGO[index].SetActive(true);
        
        // The component comes from the parallel list at the same index as the GameObject just
        // activated.
        return pooledObjectsScript[index];
    }

    public void DeactivateAll()
    {
    	for(int i = 0; i < pooledObjectsGO.Count; i++)
        {
        	pooledObjectsGO[i].SetActive(false);
        }
    }
}
