/*
 * Gives an NPC core a random sprite and a colour chosen according to the NPC_Creator found two
 * levels up the hierarchy.
 */
using UnityEngine;
using SelsaRio.Schlicht.Level;
using SelsaRio.Schlicht.Mechanics;

public class NPCCore : MonoBehaviour {

    public Sprite[] Core;
    public Color[] Col;
    private SpriteRenderer Rend;
    private NPC_Creator NPCCreator;

	// Use this for initialization
	void Start () 
    {
        Rend = transform.GetComponent<SpriteRenderer>();
        NPCCreator = transform.parent.parent.GetComponent<NPC_Creator>();

        int CoreIrisSelect = Random.Range(0, Core.Length);
        Rend.sprite = Core[CoreIrisSelect];

        // OTHER picks any entry of Col at random, BLACK uses Col[0] and every other colour Col[1],
        // so Col needs at least two entries.
        if (NPCCreator.NPC_Color == SchlichtColor.OTHER)
        {
            int ColorSelect = Random.Range(0, Col.Length);
            Rend.color = Col[ColorSelect];
        }
        else if (NPCCreator.NPC_Color == SchlichtColor.BLACK)
        {
            Rend.color = Col[0];
        }
        else
        {
            Rend.color = Col[1];
        }   
	}

    public void DisableCore()
    {
        // Hides the core by turning off its renderer while the GameObject stays active.
        Rend.enabled = false;
    }
}
