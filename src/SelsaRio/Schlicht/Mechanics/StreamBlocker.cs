/*
 * Samples the stream every streamFlowCheckRate seconds. Each time, it spawns a checker prefab as
 * its child with a lifetime equal to the interval. The checker reports the particle object that
 * hit it through CurrentlyAllowed, or null if nothing hit it before it expired. A null report
 * resets the blocker, hiding children 0 and 1 and re-enabling the BoxCollider2D on child 2, so the
 * child order matters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelsaRio.Schlicht.Tools;

namespace SelsaRio.Schlicht.Mechanics
{
    public class StreamBlocker : LevelMechanic
    {
        public float streamFlowCheckRate = 1.0f;

        public GameObject CheckerPrefab;
        GameObject currentlyAllowed;
        GameObject checkerObj;

        public GameObject CurrentlyAllowed
        {
            get
            {
                return currentlyAllowed;
            }
            set
            {
                currentlyAllowed = value;
                if (value == null) 
                {
                    Reset();
                }
            }
        }

        void Start()
        {
            StartCoroutine(Interval(streamFlowCheckRate));
        }

        void Reset()
        {
            transform.GetChild(0).gameObject.SetActive(false);
            transform.GetChild(1).gameObject.SetActive(false);
            transform.GetChild(2).gameObject.GetComponent<BoxCollider2D>().enabled = true;
        }

        public void OnParticleCollision(GameObject other)
        {
        }

        private IEnumerator Interval(float intervalTime) {
            // The enabled check happens once per interval, so disabling the component ends
            // sampling after the current wait.
            while (this.enabled) {
                CheckFlow();
                yield return new WaitForSeconds (intervalTime);
            }
        }

        void CheckFlow ()
        {
            checkerObj = Instantiate(CheckerPrefab, transform.position, transform.rotation);
            checkerObj.GetComponent<StreamBlockerChecker>().lifetime = streamFlowCheckRate;
            checkerObj.transform.SetParent(transform, true);
        }

        protected override void ExecuteMechanic()
        {
        }
    }
}
