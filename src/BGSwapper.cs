/*
 * Shows the objects in BG one after another: Start hides all of them, waits startDelay, then each
 * ItemTimer call turns on the current item and waits waitDelay. After each wait it advances
 * CurrentItem and starts itself again until the last item has been shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BGSwapper : MonoBehaviour
{
	public bool DisableOnNext;

	public GameObject[] BG;

	public float startDelay;

	public float waitDelay;

	private int CurrentItem;
	private int Items;

	void Start()
	{
		Items = BG.Length;

		for(int i = 0; i < Items; i++)
		{
			BG[i].gameObject.SetActive (false);
		}
		
		StartCoroutine(StartDelay(startDelay));
	}
	
	IEnumerator StartDelay(float startDelay)
	{
		yield return new WaitForSeconds(startDelay);

		StartCoroutine(ItemTimer(waitDelay));
	}

	IEnumerator ItemTimer (float waitTime)
	{
		SwapBG ();

		yield return new WaitForSeconds(waitTime);

		Debug.Log(Time.time);

		CurrentItem++;

		if(CurrentItem < Items)
		{
			StartCoroutine(ItemTimer(waitDelay));			
		}
	}

	void SwapBG()
	{
		BG[CurrentItem].gameObject.SetActive (true);

		// Item 0 has no predecessor, so only later items hide the one before them when
		// DisableOnNext is set.
		if(DisableOnNext && CurrentItem != 0)
		{
			int LastItem = CurrentItem - 1;

			BG[LastItem].gameObject.SetActive(false);
		}
	}
}
