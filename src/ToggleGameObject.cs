/*
 * Each call flips targetGameObject between active and inactive, using _objectOn, which starts
 * true, as the assumed current state.
 */
using UnityEngine;

public class ToggleGameObject : MonoBehaviour
{
	public GameObject targetGameObject;

	private bool _objectOn = true;
	public void ToggleGameObjectFunction(bool flag)
	{
		if(targetGameObject!=null)
		{
			if(!_objectOn)
			{
				targetGameObject.SetActive(true);
				_objectOn=true;
			}else
			{
				targetGameObject.SetActive(false);
				_objectOn=false;
			}
		}
	}
}
