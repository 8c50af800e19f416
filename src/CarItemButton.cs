/*
 * Shows a selection sprite on a shop button when the playing car's saved settings already hold
 * this button's option. itemConfig is one key=value pair, for example "color=red". It matches only
 * when the saved value for that key is the same string.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarItemButton : MonoBehaviour 
{
    public string itemConfig;
    public UISprite selectSprite;
    public int bagOrder = 1000;
    public bool enableState = true;

    private char[] charSeperater = new char[] { '=' };

    void Start()
    {
    }
    void Update()
    {
    }

    public void UpdateSelectSprite() 
    {
        if(null == selectSprite)
            return;

        bool isOnSelect = false;

        // Settings are looked up by the car object's name, which CarRepository sets to the prefab
        // name.
        Dictionary<string, string> item = CarGame.PlayerCarConfig.GetCarSettings(GameManager.Instance.PlayingCar.name);
        if (null != item) 
        {
            string[] fields = itemConfig.Split(charSeperater, System.StringSplitOptions.RemoveEmptyEntries);
            // A config without both a key and a value never matches, so the sprite is hidden.
            if(null != fields && fields.Length >= 2)
            {
                string key = fields[0];
                string value = fields[1];
                if(item.ContainsKey(key) && value.Equals(item[key]))
                {
                    isOnSelect = true;
                }
            }
        }
        
        // The sprite is hidden when there are no saved settings, the key is missing, or the values
        // differ.
        selectSprite.gameObject.SetActive(isOnSelect);
    }
}
