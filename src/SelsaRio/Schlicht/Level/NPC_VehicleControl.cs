/*
 * An NPC variant of VehicleControl that marks itself as an NPC, lowers its max mass, can drop its
 * blocking collider, and on death hides itself, disables its core, notifies its creator and leaves
 * its movement group.
 */
using System.Collections;
using SelsaRio.Schlicht.Mechanics;
using UnityEngine;

namespace SelsaRio.Schlicht.Level
{
    public class NPC_VehicleControl : VehicleControl
    {
        public NPC_Movement movementCoordinator;
        public NPC_Creator myCreator;

        public bool canCollide = true;

        protected override void Awake()
        {
            // Set before base.Awake so the base setup already sees an NPC.
            IsNPC = true;
            base.Awake();
        }


        protected override void Start()
        {

            base.Start();
            // Runs in Start, after NPC_Creator has set canCollide following Instantiate, so the
            // creator's choice applies.
            DisableForNPC();
        }

        protected override void LoadReferences()
        {
            base.LoadReferences();
            // Assigned after base.LoadReferences, so this value is the one left in place.
            _maxMass = 0.1f;
        }

        protected override void Initialize(bool isRestart = false)
        {
            // Makes the vehicle visible again on each initialize, reversing the SetVisible(false)
            // done in Die.
            SetVisible(true);
            base.Initialize(isRestart);
        }

        void DisableForNPC()
        {
            if (!canCollide)
            {
                Destroy(BlockCollider.gameObject);
            }
        }

        public override IEnumerator Reset(float resetTime)
        {
            yield return StartCoroutine(base.Reset(resetTime));
        }
        // Update is called once per frame
        void Update()
        {

        }

        void AnimateVehicleModel()
        {
            _tempI = 0;
            while (_tempI < VehicleModel.ContinuesTransitions.Count)
            {
                VehicleModel.ContinuesTransitions[_tempI].Animate(this);
                _tempI++;
            }
        }

        public void InitialStartHealth(float initStartHealth)
        {
            StartHealth = initStartHealth;
        }

        public override void Die()
        {
            // Each collider of an NPC may report its death; like the base death, it is told once.
            if (!IsAlive)
            {
                return;
            }
            base.Die();
            GetComponentInChildren<NPCCore>().DisableCore();
            if (myCreator)
            {
                myCreator.Unregister(); 
            }
            SetVisible(false);
            // Removes its entry from MyNpcs and its offset from targetRandomOffset, keeping both
            // lists in step.
            int index = movementCoordinator.MyNpcs.IndexOf(this);
            // The index is read before Remove, since afterwards IndexOf would return -1; RemoveAt
            // runs only when Remove actually found the entry.
            if (movementCoordinator.MyNpcs.Remove(this))
                movementCoordinator.targetRandomOffset.RemoveAt(index);
        }
    }
}
