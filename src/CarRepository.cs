/*
 * Singleton registry of car prefabs, keyed by prefab name and built in Awake. Each Get method
 * creates a fresh copy of the named prefab. It renames the copy to the prefab name, so later
 * lookups by object name still match, and returns either its RoarCar or the object itself. An
 * unknown name returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarRepository : MonoBehaviour
{
    public List<GameObject> carPrefabs;
    private Dictionary<string, GameObject> prefabMap;

    private static CarRepository mInstance;

    static void SetInstance(CarRepository instance)
    {
        mInstance = instance;
    }

    public static CarRepository GetInstance()
    {
        return mInstance;
    }

	void Awake ()
    {
        SetInstance(this);

        prefabMap = new Dictionary<string, GameObject>();
        // Dictionary.Add throws on a repeated key, so two prefabs with the same name stop the map
        // from being built.
        foreach (GameObject carPrefab in carPrefabs)
        {
            prefabMap.Add(carPrefab.name, carPrefab);
        }
	}
		
	void Start ()
    {

	}

    public RoarCar GetInstantiateCarPrefab(string carName) 
    {
        if (prefabMap.ContainsKey(carName))
        {
            GameObject go = GameObject.Instantiate(prefabMap[carName]);
            if (null != go)
            {
                // Instantiate adds a "(Clone)" suffix to the name, and resetting it keeps
                // name-based settings lookups working.
                go.name = prefabMap[carName].name;
                // Returns null if the prefab has no RoarCar component.
                return go.GetComponent<RoarCar>();
            }
        }
        return null;
    }

    public GameObject GetInstantiateCarGameObject(string carName)
    {
        if (prefabMap.ContainsKey(carName))
        {
            GameObject go = GameObject.Instantiate(prefabMap[carName]);
            if (null != go)
            {
                go.name = prefabMap[carName].name;
                return go;
            }
        }
        return null;
    }
}
