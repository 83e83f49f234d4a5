/*
 * Sets animator integer parameters from two lookup arrays: UpdateLayerAnimation stores a white and
 * a black layer index, and each index picks the value sent to its named parameter.
 * PauseLayerAnimation turns the Animator off or on.
 */
using UnityEngine;

public class LayerAnimControl : MonoBehaviour 
{
	public int WhiteLayer;
	public int[] WhiteIndex;
	public string WhiteParameter;

	public int BlackLayer;
	public int[] BlackIndex;
	public string BlackParameter;

	private Animator anim;

	void Awake()
	{
		
		if(this.gameObject.GetComponent<Animator>())
		{
			anim = this.gameObject.GetComponent<Animator>();
		}
		else
		{
			Debug.Log("_LayerControl requires an Animator");
		}
	}

	void Update ()
	{
	}

	public void UpdateLayerAnimation(int indexWhite, int indexBlack)
	{
		WhiteLayer = indexWhite;
		BlackLayer = indexBlack;
		indexTranslator();
	}

	void indexTranslator()
	{
		// Example: WhiteIndex {0, 4, 7} with WhiteLayer 2 sets WhiteParameter to 7.
		anim.SetInteger(WhiteParameter, WhiteIndex[WhiteLayer]);
		anim.SetInteger(BlackParameter, BlackIndex[BlackLayer]);
	}

	public void PauseLayerAnimation(bool Pause)
	{
		if(Pause)
		{
			anim.enabled = false;
		}
		else
		{
			anim.enabled = true;
		}
	}
}
