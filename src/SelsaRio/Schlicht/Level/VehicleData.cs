/*
 * Asset holding one vehicle's settings: collider prefab, mesh, materials, form, mechanic,
 * transition timings, tween type, and sound clips or sound name prefixes. It has no behaviour of
 * its own, and other code reads these fields.
 */
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Tools;
namespace SelsaRio.Schlicht.Level
{
	[CreateAssetMenu(fileName = "VehicleData", menuName = "DERU/VehicleData")]
	public class VehicleData : ScriptableObject 
	{
		/// <summary>
		/// HideInInspector only hides the field in the Inspector. It stays public and serialized,
		/// so its value comes from code or from what the asset already stores.
		/// </summary>
		[HideInInspector]
		public Material BlackTransferMaterial;
		[HideInInspector]
		public Material WhiteTransferMaterial;

		public GameObject VehicleCollider;
		public Mesh Visuals;
		public Material[] NPC_Material;

		public PlayerForm Form;
		public VehicleMechanic Mechanic;

		[Header("The Event Transitions will happen at certain events, only AnimationTime and the easing are used by now")]
		public SimpleTransition AlifeTransition;

		public string SFX_InStream_Prefix;
		public string SFX_Move_Prefix;

		/// <summary>
		/// Range clamps the Inspector slider only, and code can still assign values outside it.
		/// </summary>
		[Range(0.1f, 1f)]
		public float DeathAnimationTime = 0.25f;
		[Range(0.1f, 2f)]
		public float DeathAnimationStrength = 1f;
		
		public AudioClip SFX_Death;
		public AudioClip SFX_Damage;

		[HideInInspector]
		public string SFX_Transfer_Prefix;
		[HideInInspector]
		public string SFX_TransferEnd_Prefix;

		[HideInInspector]
		public AudioClip SFX_PrepareCube;
		[HideInInspector]
		public AudioClip SFX_DropCube;
		[HideInInspector]
		public AudioClip SFX_PickCube;
		[HideInInspector]
		public AudioClip SFX_BlockedLocation;

		public Material damageMaterial;

		public iTween.EaseType EnterTween;

		[Range(0.1f, 1f)]
		public float EnterAnimationTime = 0.5f;
		[Range(0.1f, 1f)]
		public float ExitAnimationTime = 0.5f;

		[Header("These Transitions will happen when moving or when changing the Size!")]
		public List<ShaderTransitionList> ContinuesTransitions = new List<ShaderTransitionList>();

	}
}
