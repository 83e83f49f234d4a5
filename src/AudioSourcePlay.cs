using UnityEngine;

/// <summary>
/// Plays the AudioSource on this GameObject when AudioPlay is invoked by name.
/// </summary>
public class AudioSourcePlay : MonoBehaviour {

    private AudioSource audioData; // Sound Source (AudioSource Script)

	// Use this for initialization
	void Start () {
        audioData = GetComponent<AudioSource>();
	}

    void AudioPlay()
    {
        audioData.Play();
    }
}
