/*
 * At Start, sets one Animator bool per Name entry, using the Active value at the same index, so
 * Active needs at least Name.Length entries.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChooseDummyGateAnim : MonoBehaviour
{
	public string[] Name;
	public bool[] Active;
	private Animator anim;
	
	void Start ()
	{
		anim = GetComponent<Animator>();

		for(int i = 0; i < Name.Length; i++)
		{
			anim.SetBool(Name[i], Active[i]);
		}
	}
}
