/*
 * Holds grid bounds for a challenge and, on Start, fills the assigned stream pool to its PoolSize.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
	public class ChallengeControl : MonoBehaviour 
	{
		public int MinX = -22;
		public int MaxX = 22;
		public int MinY = -13;
		public int MaxY = 13;
		
		public StreamPool Pool;

		protected virtual void Start()
		{
			if(Pool != null)
			{
				Pool.FillPool(Pool.PoolSize);
			}
		}
	}
}
