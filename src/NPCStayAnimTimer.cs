/*
 * Sets the Animator bool once an object whose grandparent is named like StayNPC has stayed in this
 * trigger for delay seconds.
 */
using UnityEngine;

public class NPCStayAnimTimer : MonoBehaviour
{

	public GameObject StayNPC;

	private float timer;

	public float delay;

	private bool triggerAction;

	public Animator Anim;

	public string ParameterName;
	
	void Start ()
	{
	}
	
	void Update ()
	{
		
	}

	void OnTriggerStay2D(Collider2D col)
	{		
		if(triggerAction == false)
		{
			// The name test needs both parent and grandparent to exist, which the null checks
			// ensure first.
			if (col.transform.parent != null && col.transform.parent.parent != null && col.transform.parent.parent.name == StayNPC.transform.name)
			{
				// Stay callbacks come once per physics step, so adding the fixed step adds up the
				// time spent in contact.
				timer += Time.fixedDeltaTime;

				if (timer >= delay)
				{
					Anim.SetBool (ParameterName, true);

					triggerAction = true;
				}
			}
		}		
	}
}
