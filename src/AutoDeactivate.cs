/*
 * Each time the object is enabled it waits one second and then deactivates itself again.
 */
using UnityEngine;
using System.Collections;

public class AutoDeactivate : MonoBehaviour 
{
	void OnEnable()
	{
		StartCoroutine(DeactivateObject());
	}
	
	IEnumerator DeactivateObject() 
	{
		yield return new WaitForSeconds(1);
		this.gameObject.SetActive(false);
	}
}
