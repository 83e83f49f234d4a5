/*
 * Base for challenge layers: Awake calls LoadReferences so each subclass gathers its parts, then
 * callers initialize, start and stop the layer.
 */
using UnityEngine;
using SelsaRio.Schlicht.Mechanics.Level;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
	public abstract class AbstractLayer : MonoBehaviour 
	{
		[HideInInspector]
		public Gate LayerGate;

		void Awake()
		{
			LoadReferences();
		}

		protected abstract void LoadReferences();

		public abstract void InitializeLayer(SchlichtColor color, bool isLastLayer);

		public abstract void StopLayer(bool isReset = false);

		public abstract void StartLayer();
	}	
}
