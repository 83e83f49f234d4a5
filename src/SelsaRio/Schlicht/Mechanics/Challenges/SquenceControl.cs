/*
 * Plays a scripted stream sequence that starts from Start: each pattern runs in order, and each
 * pattern waits its start delay and then plays its stream groups one after another. A group takes
 * one stream per entry from the pool, initializes and starts each stream, keeps them for the
 * group's duration and then returns them all. After each group comes that group's own delay. For a
 * pattern with a 1 s start delay, groups of 2 s and 3 s, and delays of 0.5 s and 1 s, the pattern
 * takes 7.5 s.
 */
using SelsaRio.Schlicht.Mechanics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
    public class SquenceControl : ChallengeControl
    {
        public PatternSequence Sequence;

        public IEnumerator PlayChallenge(PatternSequence challenge)
        {
            foreach (var pattern in challenge.Patterns)
            {

                // Waiting on the nested coroutine keeps the patterns from overlapping.
                yield return StartCoroutine(PlayPattern(pattern));


            }
        }


        //Visualize for Debug
        public void OnDrawGizmosSelected()
        {
            Color cache = Gizmos.color;
            Gizmos.color = Color.red;
            // Draws the MinX to MaxX and MinY to MaxY extent as a wire box centered on this
            // object, then restores the previous gizmo color.
            Gizmos.DrawWireCube(this.transform.position,
                new Vector3(MaxX - MinX, MaxY - MinY, 1f));
            Gizmos.color = cache;
        }

        #region Unity-Eventhandling
        protected override void Start()
        {
            base.Start();
            StartCoroutine(PlayChallenge(Sequence));
        }


        #endregion


        private IEnumerator PlayPattern(Pattern pattern)
        {
            yield return new WaitForSeconds(pattern.StartDelay);

            for (int i = 0; i < pattern.StreamGroups.Count; i++)
            {
                yield return StartCoroutine(PlayStreamGroup(pattern.StreamGroups[i]));
                // DelayAfterGroup is read with the group's index, so it needs at least as many
                // entries as StreamGroups.
                yield return new WaitForSeconds(pattern.DelayAfterGroup[i]);
            }
        }

        //Creates a list of streams from the pools and play them like they are specified + return them after
        //precided delay
        private IEnumerator PlayStreamGroup(StreamGroup group)
        {
            List<StreamMechanic> currentActive = new List<StreamMechanic>();
            foreach (var streamInfo in group.StreamInfos)
            {
                StreamMechanic pooledStream = Pool.GetPoolObject().GetComponent<StreamMechanic>();
                // Streams are initialized from their entry before they start, and all streams of a
                // group start in the same frame.
                pooledStream.InitForSequenceStream(streamInfo, false);
                pooledStream.StartStream();
                currentActive.Add(pooledStream);
            }
            yield return new WaitForSeconds(group.Duration);
            foreach (var stream in currentActive)
            {
                Pool.ReturnObject(stream);
            }
        }

    }
}
