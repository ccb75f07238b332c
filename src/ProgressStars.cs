/*
 * Lights the first n of a row of star objects that start hidden.
 */
using UnityEngine;

public class ProgressStars : MonoBehaviour 
{
	public GameObject[] stars;
	
	void Awake() 
	{		
		if (stars != null)
		{
			for (int i = 0; i < stars.Length; i++)
			{
				stars[i].SetActive(false);
			}
		}
	}

	public void SetProgress(int n)
	{
		if (stars == null)
		{
			return;
		}
		// With 3 stars, n=5 lights all 3; stars already lit stay lit.
		if (n > stars.Length)
		{
			n = stars.Length;
		}
		for (int i = 0; i < n; i++)
		{
			stars[i].SetActive(true);
		}
	}
}
