/*
 * Defines serializable stream patterns and a layer that drives its child streams and one gate.
 * LoadReferences marks every child StreamMechanic and the Gate as in-layer. InitializeLayer then
 * prepares the streams and the gate and leaves them stopped. StartLayer restarts all streams and
 * shows the gate, while StopLayer stops them and hides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Mechanics.Level;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
	[System.Serializable]
	public class StreamInfo
	{
		/// <summary>
		/// These limits match ChallengeControl's default MinX to MaxX and MinY to MaxY.
		/// </summary>
		[Range(-22, 22)]
		public int XPos;

		[Range(-13, 13)]
		public int YPos;

		public SchlichtColor Color;
		public StreamAnglePreset Angle;
		public StreamDirectionPreset Direction;
		public StreamWidthPreset Width = StreamWidthPreset.THIN;
	}

	[System.Serializable]
	public class StreamGroup
	{
		public float Duration;
		public List<StreamInfo> StreamInfos;
	}

	[System.Serializable]
	public class Pattern
	{
		public float StartDelay;
		public List<StreamGroup> StreamGroups;
		public List<float> DelayAfterGroup;

		/// <summary>
		/// Counts every stream entry across all groups, e.g. groups of 3 and 2 streams give 5.
		/// </summary>
		public int MaxStreams()
		{
			int counter = 0;
			foreach(var group in StreamGroups)
			{
				counter += group.StreamInfos.Count;
			}

			return counter;
		}
	}

	[System.Serializable]
	public class PatternSequence
	{
		public List<Pattern> Patterns;

		public int MaxStreams()
		{
			int counter = 0;
			foreach(var pattern in Patterns)
			{
				counter += pattern.MaxStreams();
			}

			return counter;
		}
	}


	public class ChallengeLayer : AbstractLayer 
	{
		[Header("This overrites the GateModel of the Gates in this Layer")]
		public GateData GateModel;

		StreamMechanic[] LayerStreams;
		
		void Awake()
		{
			LoadReferences();	
		}

		protected override void LoadReferences()
		{
			LayerStreams = GetComponentsInChildren<StreamMechanic>();
			Array.ForEach<StreamMechanic>(LayerStreams, delegate(StreamMechanic stream)
			{
				stream.IsInLayer = true;
			});
			// Takes the first Gate found under this layer. Without one, the next line throws.
			LayerGate = GetComponentInChildren<Gate>();
			LayerGate.IsInLayer = true;
		}

		public override void InitializeLayer(SchlichtColor color, bool isLastLayer)
		{
			InitializeStreams();
			InitializeGate(color, isLastLayer);
			// Stopping right after setup leaves streams stopped and the gate hidden until
			// StartLayer.
			StopLayer();
		}

		void InitializeStreams()
		{
			Array.ForEach<StreamMechanic>(LayerStreams, delegate(StreamMechanic stream)
			{
				stream.InitForLayerStream(stream.StreamColor, true);
				stream.PauseStream();
			});
		}

		void InitializeGate(SchlichtColor color, bool isLastLayer)
		{
			if(GateModel)
			{
				LayerGate.GateModel = GateModel;
			}

			// Every layer except the last gets a moving gate.
			LayerGate.IsMovingGate = !isLastLayer;
			LayerGate.Initialize(color);
		}

		public override void StopLayer(bool isReset = false)
		{
			Array.ForEach<StreamMechanic>(LayerStreams, delegate(StreamMechanic stream)
			{
				if(isReset)
				{
					// On reset, KillAllParticles runs before each stream is stopped.
					stream.KillAllParticles();
				}
				stream.StopStream();
			});
			LayerGate.gameObject.SetActive(false);
		}

		public override void StartLayer()
		{
			Array.ForEach<StreamMechanic>(LayerStreams, delegate(StreamMechanic stream)
			{
				stream.StartStream();
			});
			LayerGate.gameObject.SetActive(true);
			LayerGate.ReInitialize();
		}
	}
}
