/*
 * Places one prefab instance per slot, evenly spaced on concentric rings around this object. Each
 * slot gets a random prefab kind from that ring's triangle, square or circle arrays. The slot's
 * second child is stored in NPC and parented here. NewRingPosition later moves those stored
 * children back onto the ring positions for a chosen ring count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CircleInstantiate : MonoBehaviour
{
	public GameObject[] prefab_triangle;
	public GameObject[] prefab_square;
	public GameObject[] prefab_circle;

	public int rings;

	public int[] numberOfObjects;

	public float[] radius;

	public GameObject[] NPC;
	
	void Start ()
	{
		int count = 0;		

		for (int i = 0; i < rings; i++)
		{
			for (int j = 0; j < numberOfObjects[i]; j++)
			{
				// Even spacing around the ring: with 4 objects the angles are 0, π/2, π and 3π/2.
				float angle = j * Mathf.PI * 2 / numberOfObjects[i];

				// A unit-circle point in the XY plane scaled by this ring's radius, so z stays 0.
				Vector3 pos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius[i];

				var center = transform.position;

				Vector3 finalpos = new Vector3(center.x + pos.x, center.y + pos.y, center.z + pos.z);

				// The integer overload excludes the maximum, so f is 0, 1 or 2 and exactly one
				// branch below runs.
				int f = Random.Range(0, 3);

				if (f == 0)
				{
					prefab_triangle[i].transform.position = finalpos;

					NPC[count] = Instantiate (prefab_triangle[i], finalpos, Quaternion.identity);
				}

				if (f == 1)
				{
					prefab_square[i].transform.position = finalpos;

					NPC[count] = Instantiate (prefab_square[i], finalpos, Quaternion.identity);
				}
				if (f == 2)
				{
					prefab_circle[i].transform.position = finalpos;

					NPC[count] = Instantiate (prefab_circle[i], finalpos, Quaternion.identity);
				}

				// Only the child at index 1 of the new instance is kept and moved under this
				// object.
				NPC[count] = NPC[count].transform.GetChild (1).gameObject;

				//Assign NPC empty gameobject as parent to prefab
				NPC[count].transform.parent = transform;

				// count runs across all rings, so NPC is one flat list and needs at least as many
				// entries as the slots of all rings together.
				count++;
			}
		}

	}

	public void NewRingPosition(int r)
	{
		rings = r;

		NewCirclePosition ();
	}

	void NewCirclePosition()
	{

		int count = 0;		

		// Walks rings from r - 1 down to 0 (the rings Start laid out) and refills NPC positions in
		// that order; the count check stops writes past the array.
		for (int i = rings - 1; i >= 0; i--)
		{
			for (int j = 0; j < numberOfObjects[i]; j++)
			{
				float angle = j * Mathf.PI * 2 / numberOfObjects[i];

				Vector3 pos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius[i];

				var center = transform.position;

				Vector3 finalpos = new Vector3(center.x + pos.x, center.y + pos.y, center.z + pos.z);

				if(count < NPC.Length)
				{
					// Only entries that still hold an object get moved.
					if (NPC[count])
					    NPC[count].transform.position = finalpos;
				}
				count++;
			}
		}
	}
}
