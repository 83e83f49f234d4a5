using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Mechanics.Challenges
{
    /// <summary>
    /// Pool for challenge of streams!
    /// </summary>
    public class StreamPool : MonoBehaviour
    {
        public GameObject StreamPrefab;

        /// <summary>
        /// How many streams each FillPool call adds when GetPoolObject finds the pool empty.
        /// </summary>
        public int PoolSize = 10;

        private List<StreamMechanic> pool;

        /// <summary>
        /// Creates the initial amount of Streams
        /// </summary>
        public void FillPool(int howMany)
        {
            // A new list replaces the old one, but it is only called when the pool is empty, so no
            // free streams are lost.
            pool = new List<StreamMechanic>(howMany);
            for (int i = 0; i < howMany; i++)
            {
                GameObject streamObject = GameObject.Instantiate(StreamPrefab,
                    Vector3.zero, Quaternion.identity);

                streamObject.name = StreamPrefab.name + "_" + i.ToString();
                streamObject.transform.parent = transform;
                StreamMechanic stream = streamObject.GetComponent<StreamMechanic>();
                // Pooled streams start paused, so a new stream gives off nothing until it is
                // started.
                stream.PauseStream();
                pool.Add(stream);
            }
        }
        /// <summary>
        /// Pop a stream GameObject from the pool and reattach it to the scene
        /// </summary>
        /// <returns></returns>
        public StreamMechanic GetPoolObject()
        {
            if (pool.Count > 0)
            {
                // Taken from the end, while returned streams go in at index 0, so the
                // freshest-cleaned stream is used last.
                StreamMechanic returnStream = pool[pool.Count - 1];
                pool.Remove(returnStream);
                returnStream.transform.parent = null;
                return returnStream;
            }
            FillPool(PoolSize);
            // Recurses once after refilling; this only ends if PoolSize is above zero.
            return GetPoolObject();
        }
        /// <summary>
        /// Returns a stream to the pool and attaches it to its gameobject
        /// </summary>
        /// <param name="stream">The Stream being returned</param>
        public void ReturnObject(StreamMechanic stream)
        {
            stream.PauseStream();
            //Delays the cleaning to destroy particles after their lifetime
            StartCoroutine(DelayedCleaning(stream));
        }
        /// <summary>
        /// Waits the max lifetime before the stream goes back to the pool
        /// </summary>
        /// <param name="stream">The Stream that is returning</param>
        /// <returns></returns>
        private IEnumerator DelayedCleaning(StreamMechanic stream)
        {
            if (!IsStreamFree(stream))
            {
                // Waits one particle lifetime, read from the first child's system, so the emitted
                // particles die out before the stream is used again.
                yield return new WaitForSeconds(stream.transform.GetChild(0).GetComponent<ParticleSystem>().main.startLifetime.constant);
            }
            // The stream is back in the pool only after cleaning, so it cannot be taken while its
            // old particles still exist.
            pool.Insert(0, stream);
            stream.transform.parent = transform;
        }
        /// <summary>
        /// Checks if the stream is free
        /// </summary>
        /// <param name="stream">The stream being checked</param>
        /// <returns></returns>
        private bool IsStreamFree(StreamMechanic stream)
        {
            return stream.transform.childCount == 0;
        }
    }
}
