/*
 * Steers a group of NPC rigidbodies toward targetObject with forces, or away from the nearest
 * player or fearObject when Fear is on and that is close. MyNpcs and targetRandomOffset are
 * parallel lists: AddNPC appends to both, and every removal takes the same index from both.
 * Steering begins only after StartMove's delay sets started; when any NPC comes within
 * pauseDistance of the target, Pause clears it, and FixedUpdate restarts the delay once the first
 * NPC is far again. Stun halts steering for the whole group.
 */
using System.Collections;
using System.Collections.Generic;
using SelsaRio.Schlicht.Level.Player;
using UnityEngine;

namespace SelsaRio.Schlicht.Level
{
    public class NPC_Movement : MonoBehaviour
    {

        public Transform targetObject;
        public bool RandomDelay = false;
        float delay;
        public bool useRandomTargetOffset = false;
        public List<Vector2> targetRandomOffset = new List<Vector2>();
        public float randomOffsetMax = 1f;
        public float pauseDistance = 1f;
        [Range(0.1f, 10)]
        public float AnimationSpeed = 1;

        public Vector2 RandomSpeed = new Vector2(120, 120);

        /// <summary>
        /// Rolled once in Start from RandomStun, so every stun of this group lasts the same time.
        /// </summary>
        float stunDuration = .5f;
        public Vector2 RandomStun = new Vector2(0.1f, 10f);

        public bool _isStunned = false;
        public bool npcStun = false;
        public float distanceToTarget = 0;

        [Header("If RandomDelay = false the RandomDelayFromTo.x is used")]
        public Vector2 RandomDelayFromTo = new Vector2(0, 3);

        public Vector2 RandomFearRange = new Vector2(5, 5);

        [Header("No fearObject = Fear of Players")]
        public GameObject fearObject;

        public bool Fear = false;

        public float FearDistance = 0;

        public PlayerControl[] Players;
        public List<NPC_VehicleControl> MyNpcs = new List<NPC_VehicleControl>();

        public Transform NearestPlayer;
        /// <summary>
        /// Written by FearUpdate from the first NPC's position and shared by every NPC in
        /// TargetUpdate.
        /// </summary>
        float distanceToPlayer = 0;

        public bool started = false;
        bool waiting;

        // Use this for initialization
        void Awake()
        {
            // Gathered once, so players created later are never considered for fear.
            Players = FindObjectsOfType<PlayerControl>();

            // Picks up an NPC already placed as a child, before any NPC_Creator adds more.
            if (GetComponentInChildren<NPC_VehicleControl>())
            {
                AddNPC(GetComponentInChildren<NPC_VehicleControl>());
            }

        }


        // Use this for initialization
        void Start()
        {
            stunDuration = UnityEngine.Random.Range(RandomStun.x, RandomStun.y);
            FearDistance = UnityEngine.Random.Range(RandomFearRange.x, RandomFearRange.y);

            if (RandomDelay)
            {
                delay = UnityEngine.Random.Range(RandomDelayFromTo.x, RandomDelayFromTo.y);
            }
            else
            {
                delay = RandomDelayFromTo.x;
            }

            StartCoroutine(StartMove());
        }

        IEnumerator StartMove()
        {
            // Without NPCs or a target the coroutine ends at once and started stays false;
            // FixedUpdate starts it again once an NPC exists away from the target.
            if (MyNpcs.Count > 0 && targetObject)
            {
                // waiting keeps FixedUpdate from starting another StartMove during the delay.
                waiting = true;
                yield return new WaitForSeconds(delay);
                started = true;
                waiting = false;
            }
        }

        void Pause()
        {
            started = false;
        }
        #region FixedUpdate

        void FixedUpdate()
        {
            // Unity's overloaded null check, true once this component has been destroyed.
            if (this == null)
            {
                return;
            }
            if (MyNpcs == null)
            {
                return;
            }

            if (targetObject == null)
            {
                return;
            }

            for (int i = 0; i < MyNpcs.Count; i++)
            {
                // A destroyed NPC is dropped from both lists and the rest of this step is skipped;
                // the others are handled next physics step.
                if (MyNpcs[i] == null)
                {
                    MyNpcs.RemoveAt(i);
                    targetRandomOffset.RemoveAt(i);
                    return;
                }

                distanceToTarget = (targetObject.position - MyNpcs[i].transform.position).magnitude;
                // While paused, one StartMove at a time waits its delay until started is set.
                if (!started)
                {
                    if (distanceToTarget > pauseDistance && !waiting)
                    {
                        StartCoroutine(StartMove());
                    }
                    // This return happens at index 0, so while not started only the first NPC's
                    // distance decides when the delay restarts.
                    return;
                }

                if (Fear)
                {
                    FearUpdate();
                }

                if (!_isStunned && MyNpcs[i].IsAlive)
                {


                    if (targetObject != null)
                    {
                        TargetUpdate(i);
                    }
                    // Any single NPC reaching the target pauses the whole group.
                    if (distanceToTarget < pauseDistance)
                    {
                        Pause();
                    }
                }
            }

        }

        void TargetUpdate(int i)
        {
            if (MyNpcs[i] == null)
            {
                MyNpcs.RemoveAt(i);
                targetRandomOffset.RemoveAt(i);
                return;
            }
            // The flee force points away from NearestPlayer and scales with the distance to it, so
            // a nearer threat gives a weaker push.
            if (NearestPlayer != null && distanceToPlayer < FearDistance)
            {

                var relativeDirectionToPlayer = NearestPlayer.position - MyNpcs[i].transform.position;

                var moveForce = relativeDirectionToPlayer * MyNpcs[i].VehicleRigid.mass * 120f * Time.fixedDeltaTime;

                MyNpcs[i].VehicleRigid.AddForce(-moveForce);

                MyNpcs[i].VehicleRigid.velocity = Vector2.ClampMagnitude(MyNpcs[i].VehicleRigid.velocity, 6.93f);
            }
            else
            {

                Vector2 ConstantDestination = (Vector2)targetObject.position;

                Vector2 agentPosition = (Vector2)MyNpcs[i].transform.position;
                if (useRandomTargetOffset)
                {
                    // Each NPC keeps its own offset in [-1, 1] per axis, scaled by
                    // randomOffsetMax, so the group spreads around the target instead of piling
                    // onto one point.
                    ConstantDestination += targetRandomOffset[i] * randomOffsetMax;
                }
                Vector3 direction = ConstantDestination - agentPosition;

                // Force grows linearly with the offset: direction length 2, mass 1 and
                // fixedDeltaTime 0.02 give 2 × 1 × 120 × 0.02 = 4.8; speed is then capped at 6.93.
                var moveForce = direction * MyNpcs[i].VehicleRigid.mass * 120f * Time.fixedDeltaTime;

                MyNpcs[i].VehicleRigid.AddForce(moveForce);

                MyNpcs[i].VehicleRigid.velocity = Vector2.ClampMagnitude(MyNpcs[i].VehicleRigid.velocity, 6.93f);
            }

        }

        void FearUpdate()
        {
            //Set Game Object, if the Fear is not from the Player
            if (fearObject == null)
            {
                for (int i = 0; i < Players.Length; i++)
                {
                    // The first player only seeds NearestPlayer; later players replace it when
                    // closer to the first NPC, and distanceToPlayer ends as the distance to the
                    // one kept.
                    if (NearestPlayer == null)
                    {
                        NearestPlayer = Players[i].transform;
                        continue;
                    }
                    var npcDistanceToPlayer1 = Vector3.Distance(NearestPlayer.position, MyNpcs[0].transform.position);
                    var npcDistanceToPlayer2 = Vector3.Distance(Players[i].transform.position, MyNpcs[0].transform.position);

                    distanceToPlayer = npcDistanceToPlayer1;
                    if (npcDistanceToPlayer2 < npcDistanceToPlayer1)
                    {
                        NearestPlayer = Players[i].transform;
                        distanceToPlayer = npcDistanceToPlayer2;
                    }
                }
            }
            else
            {
                // A set fearObject replaces the players as the thing to flee.
                distanceToPlayer = Vector3.Distance(fearObject.transform.position, MyNpcs[0].transform.position);
                NearestPlayer = fearObject.transform;
            }
        }
        #endregion

        public void Stun()
        {
            // A stun while already stunned is ignored, so stuns neither stack nor extend.
            if (!_isStunned)
            {
                _isStunned = true;
                StartCoroutine(UnStun());
            }
        }

        public IEnumerator UnStun()
        {
            yield return new WaitForSeconds(stunDuration);
            _isStunned = false;
        }

        public void AddNPC(NPC_VehicleControl newNPC)
        {
            MyNpcs.Add(newNPC);
            targetRandomOffset.Add(GetRandomVec2());
        }

        void RecalculateAllRandomOffset()
        {
        }

        Vector2 GetRandomVec2()
        {
            return new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        }
    }
}
