/*
 * Fast-forwards a freshly started stream: on Start, every direct child particle system runs at
 * StartSpeedUp simulation speed for SpeedUpPeriod seconds, then gets its earlier speed back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StreamStartSpeedUp : MonoBehaviour
{

    public float StartSpeedUp = 90;
    public float SpeedUpPeriod = 1;

    private void Start()
    {
        StartCoroutine(SpeedUp());
    }

    IEnumerator SpeedUp()
    {
        List<float> normalSpeeds = new List<float>();
        foreach (Transform child in transform)
        {
            if (child.GetComponent<ParticleSystem>())
            {
                var main = child.GetComponent<ParticleSystem>().main;
                // Each child's speed is kept in child order, so each gets its own back.
                normalSpeeds.Add(main.simulationSpeed);
                main.simulationSpeed = StartSpeedUp;
            }
        }

        yield return new WaitForSeconds(SpeedUpPeriod);

        // Speeds are matched by position in the list, so this pass must see the same
        // particle-system children in the same order.
        int i = 0;
        foreach (Transform child in transform)
        {
            if (child.GetComponent<ParticleSystem>())
            {
                var main = child.GetComponent<ParticleSystem>().main;
                main.simulationSpeed = normalSpeeds[i++];
            }
        }
    }
}
