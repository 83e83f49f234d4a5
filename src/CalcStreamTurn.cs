/*
 * Converts between a turn duration and a per-unit angle factor; C runs the forward calculation and
 * V runs its inverse, each logging the result.
 */
using UnityEngine;

public class CalcStreamTurn : MonoBehaviour
{
	/*-SecMax * UnitSec = FrameSec
	-DesiredAngle / FrameSec = degree per sec
	-1 / (AngleMax / the degree per sec) = UnitAngle*/

	public float SecMax;
	public float UnitSec;
	public float DesiredAngle;
	public float AngleMax;

	private float AnglePerSec;
	private float FrameSec;
	public float UnitAngle;
	
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.C))
		{
			CalcTurn();
			Debug.Log ("UnitAngle = " + UnitAngle);
		}
		
		if(Input.GetKeyDown(KeyCode.V))
		{
			CalcTurnBack();
			Debug.Log ("SecMax = " + SecMax);
		}
	}

	void CalcTurn()
	{
		FrameSec = SecMax * UnitSec;

		AnglePerSec = DesiredAngle / FrameSec;

		// This equals AnglePerSec / AngleMax; e.g. SecMax 2, UnitSec 0.5, DesiredAngle 90 and
		// AngleMax 180 give FrameSec 1, AnglePerSec 90 and UnitAngle 0.5.
		UnitAngle = (1 / (AngleMax / AnglePerSec));
	}

	void CalcTurnBack()
	{
		// Reverses CalcTurn: UnitAngle 0.5 with AngleMax 180 gives 90, then FrameSec 1, then
		// SecMax 2.
		AnglePerSec = AngleMax * UnitAngle;

		FrameSec = DesiredAngle / AnglePerSec;

		SecMax = FrameSec / UnitSec;
	}
}
