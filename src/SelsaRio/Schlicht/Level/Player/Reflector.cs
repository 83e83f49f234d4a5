/*
 * Builds reflect streams for a vehicle's triangle sides and switches which width is shown as the
 * vehicle's size changes. At Start, for each direct child in which a Triangle_ object is found, it
 * records the side's activator and particle action, then creates one paused StreamMechanic per
 * width preset except VERY_THICK, parents it under a Reflect_Streams object on the player owner
 * and keeps it on the triangle's parent through a PositionSyncer. UpdateSize maps a scale to a
 * preset, and SwitchStreamMechanic enables just the matching streams on each side.
 */
using System.Collections.Generic;
using UnityEngine;
using SelsaRio.Schlicht.Mechanics;
using SelsaRio.Schlicht.Level.Activators;
using SelsaRio.Schlicht.Menu;

namespace SelsaRio.Schlicht.Level.Player
{
    public class Reflector : MonoBehaviour
    {

        public List<SelsaRio.Schlicht.Level.Activators.Activator_Object> activators;

        public GameObject Prefab_TransformOnly;

        public GameObject Prefab_EmptyStream;

        /// <summary>
        /// Per-side particle actions; each linkedStreams list holds that side's width variants,
        /// which SwitchStreamMechanic toggles.
        /// </summary>
        public List<SelsaRio.Schlicht.Level.Activators.Action_PlayParticles> Sides = new List<Action_PlayParticles>();

        public List<GameObject> Prefabs_ReflectStreams;
        public List<GameObject> Prefabs_ChallengeReflectStreams;

        private readonly string GO_TRIANGLE_PREFIX = "Triangle_";
        private readonly string GO_CATCHER_PREFIX = "Catcher_";

        /// <summary>
        /// Starts at VERY_THICK, which no size maps to, so the first call after Start always
        /// switches.
        /// </summary>
        private StreamWidthPreset _lastWidth = StreamWidthPreset.VERY_THICK;

        private VehicleControl vehicle;

        /// <summary>
        /// Up to 1 gives VERY_THIN, above 1 up to 1.5 gives THIN and above 3.2 gives THICK; e.g.
        /// 1.2 gives THIN, while 2.0 matches no branch and keeps the current width.
        /// </summary>
        public void UpdateSize(float scale)
        {
            if(scale <= 1)
            {
                SwitchStreamMechanic(StreamWidthPreset.VERY_THIN);
            }
            else if(scale <= 1.5f)
            {
                SwitchStreamMechanic(StreamWidthPreset.THIN);
            }
            else if (scale > 3.2f)
            {
                SwitchStreamMechanic(StreamWidthPreset.THICK);
            }

        }

        public void StopAllSubstreams()
        {
            foreach (Action_PlayParticles action in Sides)
            {
                action.Stop_Action();
            }
        }

        // Use this for initialization
            void Start()
        {
            // Streams are built only for a parent vehicle with a PlayerOwner; otherwise Sides gets
            // no entries here and SwitchStreamMechanic returns early.
            vehicle = transform.parent.GetComponent<VehicleControl>();
            if(vehicle && vehicle.PlayerOwner)
            {
                // The container sits under the player owner instead of the vehicle, so the streams
                // do not follow the vehicle's transform directly; PositionSyncer places them
                // instead.
                GameObject emptyGOParent = Instantiate(Prefab_TransformOnly, vehicle.PlayerOwner.transform);
                emptyGOParent.name = "Reflect_Streams";
                CreateReflectorStreams(emptyGOParent.transform);
            }
        }

        private void CreateReflectorStreams(Transform parent)
        {
            
            Transform childTransform = null;
            GameObject childGO = null;

            Activator_Object actObj = null;
            for (int i = 0; i < transform.childCount; i++)
            {
                childTransform = transform.GetChild(i); 
                childGO = childTransform.gameObject.GetChildWhichNameContains(GO_TRIANGLE_PREFIX);

                if (childGO)
                {
                    actObj = childGO.GetComponent<Activator_Object>();
                    // A triangle without an Activator_Object still gets sub-streams but is not
                    // added to Sides, so SwitchStreamMechanic never toggles them.
                    if (actObj)
                    {
                        activators.Add(actObj);
                        Sides.Add(childGO.GetComponent<Action_PlayParticles>());
                    }

                    CreateSubStreams(childGO, parent, childGO.transform.parent);

                }

            }
        }

        private void CreateSubStreams(GameObject triangleGO, Transform parent, Transform linkedPosition)
        {
            // Streams take the opposite colour of the vehicle: a BLACK vehicle gets WHITE streams,
            // any other colour gets BLACK.
            SchlichtColor streamColor = SchlichtColor.BLACK;

            if( transform.parent.GetComponent<VehicleControl>().Interactable_Color 
                == SchlichtColor.BLACK)
            {
                streamColor = SchlichtColor.WHITE;
            }

            // One stream per StreamWidthPreset value other than VERY_THICK, which is never built
            // and serves only as the initial _lastWidth.
            foreach (StreamWidthPreset widthPreset in System.Enum.GetValues(typeof(StreamWidthPreset)))
            {
                if(widthPreset == StreamWidthPreset.VERY_THICK)
                {
                    continue;
                }

                StreamMechanic stream = CreateStreamMechanic(triangleGO,0);
                stream.StreamColor = streamColor;
                stream.WidthPreset = widthPreset;
                stream.PauseStream();
                stream.gameObject.name = stream.gameObject.name.Replace("EmptyStream(Clone)_", string.Empty);
                stream.transform.rotation = triangleGO.transform.rotation; //reset rotation of empty child

                LinkStream(stream, parent, linkedPosition);

                // Adding the stream to linkedStreams is what lets SwitchStreamMechanic find and
                // toggle it.
                triangleGO.GetComponent<Action_PlayParticles>().linkedStreams.Add(stream);

            }
            
        }

        private void LinkStream(StreamMechanic subStreamMech, Transform parent, Transform linkedPosition)
        {
            subStreamMech.transform.SetParent(parent);
            // A fresh PositionSyncer runs in world mode with zero Offset, so each frame the stream
            // sits exactly on linkedPosition.
            PositionSyncer ps = subStreamMech.gameObject.AddComponent<PositionSyncer>();
            ps.linkedTransform = linkedPosition;
        }

        private StreamMechanic CreateStreamMechanic(GameObject triangleGO, float yOffset)
        {
            // Spawned with zero rotation at the triangle's position moved down by yOffset; e.g.
            // yOffset 0.5 at (2, 3, 0) gives (2, 2.5, 0).
            GameObject subStreamGO = Instantiate(Prefab_EmptyStream, triangleGO.transform.position -  new Vector3(0, yOffset, 0), Quaternion.Euler(0, 0, 0));
            StreamMechanic subStreamMech = subStreamGO.GetComponent<StreamMechanic>();

            if(Bootstraper.Instance.WorldOrder.IsChallengeLevel)
            {
                SetStreamPrefabs(Prefabs_ChallengeReflectStreams, subStreamMech);
            }
            else
            {
                SetStreamPrefabs(Prefabs_ReflectStreams, subStreamMech);
            }

            return subStreamMech;
        }

        /// <summary>
        /// Assigns each prefab to a slot by its name suffix, tested in the order left edge, right
        /// edge, thick, thin, so the first matching suffix wins; a name matching none is skipped,
        /// and a later match for the same slot replaces an earlier one.
        /// </summary>
        private void SetStreamPrefabs(List<GameObject> prefabs, StreamMechanic streamMech)
        {
            foreach (GameObject childPrefab in prefabs)
            {

                if (childPrefab.name.EndsWith(StreamMechanic.EDGE_LEFT_SUBFIX))
                {
                    streamMech.Prefab_EDGE_LEFT = childPrefab;
                }
                else if (childPrefab.name.EndsWith(StreamMechanic.EDGE_RIGHT_SUBFIX))
                {
                    streamMech.Prefab_EDGE_RIGHT = childPrefab;
                }
                else if (childPrefab.name.EndsWith(StreamMechanic.THICK_SUBFIX))
                {
                    streamMech.Prefab_MIDDLE_THICK = childPrefab;
                }
                else if (childPrefab.name.EndsWith(StreamMechanic.THIN_SUBFIX))
                {
                    streamMech.Prefab_MIDDLE_THIN = childPrefab;
                }

            }
            streamMech.DirectionPreset = StreamDirectionPreset.START_ANGLE_180;
        }

        /// <summary>
        /// Activates only the streams whose WidthPreset equals the width and deactivates all others
        /// on every side. Repeated calls with the same width, and calls before Start has built the
        /// streams, return early.
        /// </summary>
        private void SwitchStreamMechanic(StreamWidthPreset width)
        {
            if (width == _lastWidth || Sides.Count == 0)
            {
                return;
            }

            for (int child = 0; child < Sides.Count; child++)
            {
                for (int i = 0; i < Sides[child].linkedStreams.Count; i++)
                {
                    if (Sides[child].linkedStreams[i].WidthPreset == width)
                    {
                        Sides[child].linkedStreams[i].gameObject.SetActive(true);
                        RetriggerStreams(Sides[child], Sides[child].linkedStreams[i]);
                    }
                    else
                    {
                        Sides[child].linkedStreams[i].gameObject.SetActive(false);
                    }
                }
            }

            // Stored only after the loop, so a call that returned early because no sides existed
            // yet does not block that width once the sides are built.
            _lastWidth = width;
        }
        /// <summary>
        /// Starts the side's action again only when its Activator_Object state is something other
        /// than no_Income, so any other side stays stopped after a width change.
        /// </summary>
        private void RetriggerStreams(Action_PlayParticles action, StreamMechanic stream)
        {
            if(action.GetComponent<Activator_Object>()._state == Activator_STATE.no_Income)
            {
                return;
            }
            action.Start_Action();
        }
    }
}
