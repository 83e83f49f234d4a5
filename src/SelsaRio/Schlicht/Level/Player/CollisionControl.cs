/*
 * Reacts to contact between this vehicle and other vehicles: on contact it plays the bounce
 * animation, bounce or intimacy sounds, rumble and touch-time achievement updates, and for a
 * vehicle with no owning player it registers or unregisters the collision with the other vehicle
 * instead. A cooldown timer runs in Update: each contact resets the count and starts cooling, and
 * once the count reaches intiamcyCoolTime, intimacyCooled becomes true. Start looks up
 * PlayerControl and VehicleControl in the parents, and the handlers then read _vehicle.
 */
using SelsaRio.Schlicht.Menu;
using UnityEngine;

namespace SelsaRio.Schlicht.Level.Player
{
    /// <summary>
    /// Handling collsion between clusters.
    /// </summary>
    public class CollisionControl : MonoBehaviour
    {
        public PlayerControl Player = null;
        public VehicleControl _vehicle = null;

        public bool intimacyCooled = false;
        public bool intimacyCooling = false;

        private float intimacyCoolCount = 0f;
        public float intiamcyCoolTime = 0.5f;


        #region Monobehaviour Functions
        void Start()
        {
            Player = this.GetComponentInParent<PlayerControl>();
            _vehicle = GetComponentInParent<VehicleControl>();
        }

        void Update()
        {
            if (intimacyCooling)
            {
                // Two-frame hand-off: the frame that reaches the threshold sets intimacyCooled,
                // and the next frame clears the count and stops cooling.
                if (intimacyCooled)
                {
                    this.ResetIntimacyCooling();
                    intimacyCooling = false;
                }
                else
                {
                    intimacyCoolCount += Time.deltaTime;
                    if (intimacyCoolCount >= intiamcyCoolTime)
                    {
                        intimacyCooled = true;
                    }
                }
            }
        }

        private void ResetIntimacyCooling()
        {
            intimacyCoolCount = 0f;
        }

        private void StartCoolingIntimacy()
        {
            // Only when cooling is not already running is intimacyCooled cleared; a contact
            // mid-cooldown relies on the count reset made just before this call.
            if (!intimacyCooling)
            {
                intimacyCooling = true;
                intimacyCooled = false;
            }
        }

        public void OnCollisionEnter2D(Collision2D Col)
        {
            // The driver is whoever owns the vehicle now; a vehicle left behind has none.
            Player = _vehicle.PlayerOwner;
            // Enter finds the other vehicle with GetComponentInChildren, while Stay and Exit use
            // GetComponentInParent, so each searches a different part of its hierarchy.
            VehicleControl colVehicle = Col.gameObject.GetComponentInChildren<VehicleControl>();

            if (Player && colVehicle)
            {

                Player.StartCoreAnimation(PlayerControl.CORE_ANI_BOUNCE);

                ResetIntimacyCooling();
                StartCoolingIntimacy();

                // A relative speed above 3 counts as a bounce with sound and rumble; 3 or less
                // counts as a soft touch that starts the intimacy sound.
                if (Player.Vehicle && Col.relativeVelocity.magnitude > 3f)
                {
                    Player.Vehicle.SFX_Bounce(colVehicle.IsNPC);

                    RumbleController.Instance.RumbleSetRumble("PlayerCollision", this.Player.Interactable_Color);
                }
                else
                {
                    Player.Vehicle.SFX_Start_Intimacy();
                    if (!colVehicle.IsClone && !colVehicle.IsNPC)
                    {
                        Bootstraper.Instance.AchievementsManager.UpdateTouchTime();
                    }
                }
            }
            if (Player == null && colVehicle)
            {
                colVehicle.RegisterCollision(_vehicle);
            }
        }

        public void OnCollisionStay2D(Collision2D Col)
        {
            VehicleControl colVehicle = Col.gameObject.GetComponentInParent<VehicleControl>();

            if (colVehicle)
            {
                // Unlike Enter and Exit, Stay does not check for an owning player, so it runs for
                // every vehicle contact.
                colVehicle.CheckStayInCollsion(true);

                ResetIntimacyCooling();
                StartCoolingIntimacy();


                if (!colVehicle.IsClone && !colVehicle.IsNPC)
                {
                    Bootstraper.Instance.AchievementsManager.UpdateTouchTime();
                }
            }

        }

        public void OnCollisionExit2D(Collision2D Col)
        {
            Player = _vehicle.PlayerOwner;
            VehicleControl colVehicle = Col.gameObject.GetComponentInParent<VehicleControl>();

            if (Player && colVehicle)
            {
                Player.Vehicle.SFX_Stop_Intimacy();
                if (!intimacyCooling)
                {
                    // Sets cooling without clearing intimacyCooled, unlike StartCoolingIntimacy,
                    // so a cooldown already finished is not restarted here.
                    intimacyCooling = true;
                }

                if (!colVehicle.IsClone && !colVehicle.IsNPC)
                {
                    Bootstraper.Instance.AchievementsManager.UpdateTouchTime();
                }
            }
            if (Player == null && colVehicle)
            {
                colVehicle.UnregisterCollision(_vehicle);
            }
        }
        #endregion
    }
}
