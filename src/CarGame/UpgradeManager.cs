/*
 * Holds upgrade items set in the inspector, each with a name and two colors, behind a singleton
 * that looks them up by name. Awake sets Instance and builds the name map, so GetItem works only
 * after Awake.
 */
using UnityEngine;
using System.Collections.Generic;	//Generic을 추가하면 List 사용가능

namespace CarGame {

  [System.Serializable]	// Serializable을 하지 않으면 inspector 창에 표시가 안됨
  public class UpgradeItem {
    public string name;
    public Color mainColor;
    public Color subColor;
  }

}

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Names must be unique, because a repeated name makes Dictionary.Add throw in Awake.
    /// </summary>
    public List<CarGame.UpgradeItem> items;
    private List<string> ownedItems;
    private Dictionary<string, CarGame.UpgradeItem> itemMap;

    private static UpgradeManager instance;

    // Use this for initialization
    void Awake()
    {
	    // If several instances exist, the one whose Awake runs last becomes Instance.
	    Instance = this;

		ownedItems = new List<string>();
		itemMap = new Dictionary<string, CarGame.UpgradeItem>();
		foreach( CarGame.UpgradeItem item in items) {
			itemMap.Add(item.name, item);
		}
	}

    // Use this for initialization
    void Start()
    {

    }

    public static UpgradeManager Instance {
        private set { instance = value; }
        get { return instance; }
    }

	public CarGame.UpgradeItem GetItem(string itemName) {
		if( itemMap.ContainsKey(itemName) ) {
			return itemMap[itemName];
		}
		// An unknown name falls back to the first item. This throws if the list is empty.
		return items[0];
	}

	public int GetUpgradeLevel(string itemName) {
		return 0;
	}
}
