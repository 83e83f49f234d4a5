/*
 * Layer subtype whose overrides all return at once, so it looks up no streams or gate. It only
 * holds PauseTime, DestoryLayersBefore and ActionAfterPause as data.
 */
using UnityEngine;
using SelsaRio.Schlicht.Mechanics.Level;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
	public class ChallengePauseLayer : ChallengeLayer
	{
		public System.Action ActionAfterPause;

		[Range(1, 30)]
		public float PauseTime = 5f;
		public bool DestoryLayersBefore = true;

		public override void InitializeLayer(SchlichtColor color, bool isLastLayer)
		{
			return;
		}

		public override void StartLayer()
		{
			return;
		}

		public override void StopLayer(bool isReset = false)
		{
			return;
		}

		protected override void LoadReferences()
		{
			return;
		}


	}		
}
