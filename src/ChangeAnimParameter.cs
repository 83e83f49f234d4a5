/*
 * Forwards a level number to the main camera's Animator as the BossLevel integer, so Start must
 * run first.
 */
using UnityEngine;

public class ChangeAnimParameter : MonoBehaviour
{
	Animator Anim;

	public int CurrentLevel;

	void Start ()
	{
		Anim = Camera.main.GetComponent<Animator>();
	}
	
	public void ChangeLevel(int CurrentLevel)
	{
		Anim.SetInteger ("BossLevel", CurrentLevel);
	}
}
