/*
 * Applies saved car options written as comma-separated key=value pairs, for example
 * "horn=1,lp=ABC". ApplyExpansion splits the entries, and each one goes through UseExpansion. That
 * call either recolors the cached body material, toggles the horn or lights flags, or writes plate
 * text to the labels. Awake resets both flags and caches the material before applying
 * initialExpansions, so the color entries have a material to write to.
 */
using UnityEngine;
using CarGame;

public class CarExpansion : MonoBehaviour
{
    public const string PlateKey = "lp";
    public string initialExpansions;
    public Renderer car;
    public int matIndex;

    public UILabel numberTextLabel;
    public UILabel numberTextMainLabel;

    private bool hornEnabled;
    private bool lightsEnabled;

    private Material mat;
    private char[] keyValueSeparator = new char[] { '=' };
    private char[] entrySeparator = new char[] { ',' };
	
	
	void Awake ()
	{
        SetHornOn(false);
        SetLightsOn(false);

        // Must come before ApplyExpansion below, because a color entry writes to this material.
        mat = car.materials[matIndex];

        if(!string.IsNullOrEmpty(initialExpansions))
        {
            ApplyExpansion(initialExpansions);
        }
	}

    private void SetHornOn(bool value)
    {
        hornEnabled = value;
    }

    public bool HornOn()
    {
        return hornEnabled;
    }

    private void SetLightsOn(bool value)
    {
        lightsEnabled = value;
    }

    public bool LightsOn()
    {
        return lightsEnabled;
    }
	
	public void UseExpansion(string strExpans)
	{
		// Empty pieces are dropped, so "horn=" gives one field and is ignored; with "a=b=c" only a
		// and b are used.
		string[] fields = strExpans.Split (keyValueSeparator, System.StringSplitOptions.RemoveEmptyEntries);
		if (fields.Length >= 2) {
            string key = fields[0];
            string value = fields[1];
			UseExpansion(key, value);
		}		
	}

    public void UseExpansion(string key, string value)
    {
        if (key.Equals("color"))
        {
            // The value is an upgrade item name; its main and sub colors go to the body and
            // reflection color properties.
            UpgradeItem rsColor = UpgradeManager.Instance.GetItem(value);
            mat.SetColor("_Color", rsColor.mainColor);
            mat.SetColor("_ReflectColor", rsColor.subColor);
        }
        else if (key.Equals("horn"))
        {
            // Only the exact string "1" turns the flag on; any other value turns it off. Keys that
            // match no branch are ignored.
            SetHornOn(value.Equals("1"));
        }
        else if (key.Equals("lights"))
        {
            SetLightsOn(value.Equals("1"));
        }
        else if (key.Equals(PlateKey))
        {
            SetText(value);
        }
    }

	public void ApplyExpansion(string strExpansions)
	{
        // Empty entries from doubled or trailing commas are skipped.
        string[] expansions = strExpansions.Split(entrySeparator, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string expans in expansions)
        {
            UseExpansion(expans);
        }
	}

    public void SetText(string content)
    {
        // Each label is optional, and the text goes to whichever labels are assigned.
        if (null != numberTextLabel)
        {
            numberTextLabel.text = content;
        }

        if (null != numberTextMainLabel)
        {
            numberTextMainLabel.text = content;
        }
    }
}
