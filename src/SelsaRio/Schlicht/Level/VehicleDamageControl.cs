/*
 * Scales this damage collider to the local scale of the player collider held by the VehicleControl
 * on the parent object.
 */
using UnityEngine;

namespace SelsaRio.Schlicht.Level
{
	public class VehicleDamageControl : MonoBehaviour 
	{	
		public Collider2D DamageCollider;
		private VehicleControl _vehicle;
		
		void Awake()
		{
			DamageCollider = GetComponent<Collider2D>();
			_vehicle = transform.parent.GetComponent<VehicleControl>();
		}

		public void UpdateDamageSize()
		{
			this.transform.localScale = _vehicle.PlayerCollider.transform.localScale;
		}
	}
}
