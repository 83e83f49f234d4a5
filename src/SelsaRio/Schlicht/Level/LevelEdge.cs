/*
 * A trigger at the level edge that tells the level control which player vehicles and in-game texts
 * are close to the screen border. Enter and stay register them, exit unregisters them, and
 * vehicles also record this edge through RegisterCollision.
 */
namespace SelsaRio.Schlicht.Level {
	using UnityEngine;
	using UnityEngine.Assertions;
	using SelsaRio.Schlicht.Menu;

	public class LevelEdge : MonoBehaviour {

		public AbstractLevelControl LevelControl;

		/// <summary>
		/// Only colliders with a parent are checked for a vehicle, and NPC vehicles are ignored.
		/// Parentless colliders tagged IngameText are passed in with their own Rigidbody2D.
		/// </summary>
		private void OnTriggerEnter2D(Collider2D coll) {
			if (coll.transform.parent) {
				VehicleControl otherVehicle = coll.transform.parent.GetComponent<VehicleControl>();
				if (otherVehicle && !otherVehicle.IsNPC) {
					RegisterCloseToScreen(otherVehicle, true);
				}
			} else if (coll.gameObject.CompareTag("IngameText")) {
				RegisterCloseToScreen(coll.transform, true, coll.GetComponent<Rigidbody2D>());
			}
		}

		/// <summary>
		/// A vehicle with a PlayerOwner is reported by the owner's transform and rigidbody, not its
		/// own. Registering needs both a transform and a rigidbody, so a tagged text with no
		/// Rigidbody2D is never registered; unregistering needs only the transform.
		/// </summary>
		private void RegisterCloseToScreen(object objToClose, bool register, Rigidbody2D rigidToClose = null) {
			Transform t = null;
			Rigidbody2D rigid = null;

			if (objToClose is VehicleControl) {
				VehicleControl otherVehicle = objToClose as VehicleControl;
				if (register) {
					otherVehicle.RegisterCollision(this);
				} else {
					otherVehicle.UnregisterCollision(this);
				}

				t = otherVehicle.transform;
				rigid = otherVehicle.VehicleRigid;
				if (otherVehicle.PlayerOwner) {
					t = otherVehicle.PlayerOwner.transform;
					rigid = otherVehicle.PlayerOwner.PlayerRigid;
				}
			} else if (objToClose is Transform) {
				t = objToClose as Transform;
				rigid = rigidToClose;
			}

			if (t && rigid && register) {
				LevelControl.RegisterObjectCloseToScreen(t, rigid);
			} else if (t && !register) {
				LevelControl.UnregisterObjectCloseToScreen(t);
			}
		}

		/// <summary>
		/// Repeats the registration on every stay callback and also calls CheckStayInCollsion(true)
		/// on the vehicle.
		/// </summary>
		private void OnTriggerStay2D(Collider2D coll) {
			if (coll.transform.parent) {
				VehicleControl otherVehicle = coll.transform.parent.GetComponent<VehicleControl>();
				if (otherVehicle && !otherVehicle.IsNPC) {
					RegisterCloseToScreen(otherVehicle, true);
					otherVehicle.CheckStayInCollsion(true);
				}
			} else if (coll.gameObject.CompareTag("IngameText")) {
				RegisterCloseToScreen(coll.transform, true, coll.GetComponent<Rigidbody2D>());
			}
		}

		private void OnTriggerExit2D(Collider2D coll) {
			if (coll.transform.parent) {
				VehicleControl otherVehicle = coll.transform.parent.GetComponent<VehicleControl>();
				if (otherVehicle && !otherVehicle.IsNPC) {
					RegisterCloseToScreen(otherVehicle, false);
				}
			} else if (coll.gameObject.CompareTag("IngameText")) {
				// No rigidbody is passed, because unregistering uses only the transform.
				RegisterCloseToScreen(coll.transform, false);
			}
		}
	}
}
