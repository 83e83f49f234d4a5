/*
 * Runs every rendered frame, even in the editor, through the effect material.
 */
using UnityEngine;

[ExecuteInEditMode()] 
public class PostEffect : MonoBehaviour {

	public Material effect;

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		Graphics.Blit(source, destination, effect);
	}

}
