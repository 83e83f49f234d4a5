/*
 * Nudges an animator float in 0.01 steps on each transfer action: player 0 moves it down and
 * player 1 moves it up.
 */
using UnityEngine;
using SelsaRio.Schlicht.Menu;
using SelsaRio.InputHandling;

public class AnimSetFloat : MonoBehaviour {

	public Animator anim;
	public bool canAnim;
	public float floatParameter;
	public string nameParameter;

	public void Start() {
		// Subscribed here and removed in OnDestroy, so the adaptor stops calling this component
		// once it is destroyed.
		Bootstraper.Instance.InControlAdaptor.onTransferAction += ChangeFloat;
	}

	public void OnDestroy() {
		Bootstraper.Instance.InControlAdaptor.onTransferAction -= ChangeFloat;
	}

	private void ChangeFloat (PlayerDevice pDevice)
	{
		if (anim == null) {
			return;
		}

        if (pDevice.PlayerNumber == 0)
        {
            // The bound is checked before the step, so the value can end slightly past a limit,
            // e.g. 0.005 minus 0.01 gives -0.005.
            if(floatParameter > 0)
            {
                floatParameter -= 0.01f;
            }
            
        }
        else if (pDevice.PlayerNumber == 1)
        {
            if(floatParameter < 1)
            {
                floatParameter += 0.01f;
            }
        }
        anim.SetFloat(nameParameter, floatParameter);
    }
}
