using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds a name-keyed lookup of factory prefabs when it wakes and hands out new instances of them.
/// A prefab is named like the factory sprites, city first: "Iran_F1" is factory "F1" of Iran.
/// </summary>
public class PrefabProvider : MonoBehaviour {
    private static PrefabProvider _prefabProvider;

    public static PrefabProvider instance {
        get {
            if (_prefabProvider == null)
            {
                _prefabProvider = FindObjectOfType<PrefabProvider>();
            }
            return _prefabProvider;
        }
    }

    [Header("Factories Prefabs (each carries a FactoryView)")]
    [SerializeField] GameObject[] iranFactories;
    [SerializeField] GameObject[] heavenFactories;

    Dictionary<string, GameObject> prefabs;

    void Awake () {
        prefabs = new Dictionary<string, GameObject>();
        foreach (GameObject prefab in iranFactories) {
            prefabs.Add("Factory" + prefab.name, prefab);
        }
        foreach (GameObject prefab in heavenFactories) {
            prefabs.Add("Factory" + prefab.name, prefab);
        }
    }

    string GetCurrentCityName ()
    {
        return GameManager.instance.GetCurrentCityOnlyForBotTest().GetCityType().ToString();
    }

    /// <summary>
    /// A new instance of the current city's prefab for that factory; null (and an error logged)
    /// when there is none.
    /// </summary>
    public GameObject GetFactoryPrefab(string factoryName)
    {
        GameObject prefab;
        if (!prefabs.TryGetValue("Factory" + GetCurrentCityName() + "_" + factoryName, out prefab))
        {
            Debug.LogErrorFormat("No factory prefab for {0} in {1}", factoryName, GetCurrentCityName());
            return null;
        }
        return Instantiate(prefab);
    }
}
