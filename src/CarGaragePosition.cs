/*
 * Holds a single public Z value on an object; its Start method does nothing.
 */
using UnityEngine;

public class CarGaragePosition : MonoBehaviour 
{
    public float Z;

	void Start () 
    {
	}
}
