/*
 * Spawns NPC vehicles from a prefab as children of this object, one per creationInterval, each
 * with randomized health, and hands each one to the NPC_Movement on the same object. A coroutine
 * keeps spawning until a cap stops it, while Paused only skips ticks. Each NPC links back here and
 * calls Unregister when it dies, which lowers the live count and, with canRestartAfterDeath,
 * starts creation again.
 */
using System.Collections;
using UnityEngine;
using SelsaRio.Schlicht.Mechanics;

namespace SelsaRio.Schlicht.Level
{
    public class NPC_Creator : MonoBehaviour
    {
        public GameObject NPC_Prefab;
        public VehicleData VehicleModel;
        public SchlichtColor NPC_Color;
        public bool createEndless;
        [Header("H: 20 -> Speed 10, H: 100 -> Speed 5, H: 200, Speed: 2")]
        [Range(20, 300)]
        public float SpecificStartHealth = 100;
        public float randomHealthVariance = 20;

        public bool createAtStart = true;

        /// <summary>
        /// Number of agents you want to maximally be created. -1 means endless
        /// </summary>
        public int maxNumberOfAgents = -1;

        /// <summary>
        /// How many of this NPC_Creator you want to create until you enter.
        /// Superseeds MaxNumberOfAgents. -1 means endless
        /// </summary>
        public int stopAfterAgents = -1;
        [Range(0.0f, 60.0f)]
        public float creationInterval;
        bool isCreating;
        bool startCreating;
        public bool createContinous = true;
        /// <summary>
        /// Counts created minus died, so the caps are compared against NPCs still alive.
        /// </summary>
        private int createdAgents;

        /// <summary>
        /// Should the NPCs be added again, once one agent dies
        /// </summary>
        public bool canRestartAfterDeath;
        public bool canCollide = true;

        NPC_Movement movement;

        public bool Paused;
        void Awake()
        {
            Reset();
            movement = GetComponent<NPC_Movement>();
            if (createAtStart)
            {
                StartCreating();
            }
            else if (createContinous)
            {
                StartCreating();
            }
        }

        /// <summary>
        /// Copies a positive stopAfterAgents into maxNumberOfAgents, so stopAfterAgents 3 caps
        /// creation at 3 NPCs alive at once.
        /// </summary>
        void Reset()
        {
            createdAgents = 0;
            if(stopAfterAgents > 0)
            {
                maxNumberOfAgents = stopAfterAgents;
            }
        }
        void CreateOneNPC()
        {

            // One random value goes on all three axes, between -0.1 and 0.01, so spawns scatter
            // slightly along the diagonal from this object.
            float randomOffset = UnityEngine.Random.Range(-0.1f, 0.01f);
            Vector3 offset = new Vector3(randomOffset, randomOffset, randomOffset);

            GameObject tmpNpcObj = Instantiate(NPC_Prefab, transform.position + offset, NPC_Prefab.transform.rotation, transform);

            NPC_VehicleControl tmpNPC = tmpNpcObj.GetComponent<NPC_VehicleControl>();

            tmpNPC.Interactable_Color = NPC_Color;
            tmpNPC.VehicleModel = VehicleModel;
            // Set right after Instantiate; the NPC reads canCollide later in its Start, so this
            // value takes effect.
            tmpNPC.canCollide = canCollide;

            // With SpecificStartHealth 100 and variance 20, start health falls between 80 and 120.
            tmpNPC.InitialStartHealth(SpecificStartHealth + UnityEngine.Random.Range(-randomHealthVariance, randomHealthVariance)); 

            movement.AddNPC(tmpNPC);
            tmpNPC.movementCoordinator = movement;

            tmpNPC.myCreator = this;

        }

        IEnumerator CreateInInterval()
        {
            while (isCreating)
            {
                // The wait comes first, so the first NPC appears creationInterval seconds after
                // StartCreating; while Paused the loop keeps waiting but creates nothing.
                yield return new WaitForSeconds(creationInterval);
                if (!Paused)
                {
                    if (!createEndless && stopAfterAgents > 0 && createdAgents > stopAfterAgents)
                    {
                        StopCreation();
                    }

                    // With maxNumberOfAgents 3 this creates on three ticks; on the fourth,
                    // createdAgents is 3, creation stops and continue ends the loop.
                    if (maxNumberOfAgents != -1 && createdAgents >= maxNumberOfAgents)
                    {
                        StopCreation();
                        continue;
                    }

                    CreateOneNPC();
                    createdAgents += 1;
                }
               

            }

        }
        public void StartCreating()
        {
            isCreating = true;
            StartCoroutine(CreateInInterval());
        }

        public void StopCreation()
        {
            isCreating = false;
        }

        public void Unregister()
        {
            createdAgents -= 1;
            // The isCreating check keeps a second CreateInInterval coroutine from starting while
            // one still runs.
            if (canRestartAfterDeath && !isCreating)
            {
                StartCreating();
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = VehicleModel.NPC_Material[0].GetColor("_Color");
            Gizmos.DrawSphere(transform.position, 0.1f);
        }
    }
}
