using UnityEngine;
using System.Collections;

/// <summary>
/// Runs child particle systems fast for SpeedUpPeriod seconds, so a stream appears already filled
/// at start.
/// </summary>
public class StreamStartSpeedUp : MonoBehaviour
{

    float NormalSpeed;
    public float StartSpeedUp = 90;
    public float SpeedUpPeriod = 1;

    private void Start()
    {
        StartCoroutine(SpeedUp());
    }

    IEnumerator SpeedUp()
    {
        foreach (Transform child in transform)
        {
            if (child.GetComponent<ParticleSystem>())
            {
                var main = child.GetComponent<ParticleSystem>().main;
                // One shared field holds the last child's speed, and every child is restored to
                // that value.
                NormalSpeed = main.simulationSpeed;
                main.simulationSpeed = StartSpeedUp;
            }
        }

        yield return new WaitForSeconds(SpeedUpPeriod);

        foreach (Transform child in transform)
        {
            if (child.GetComponent<ParticleSystem>())
            {
                var main = child.GetComponent<ParticleSystem>().main;
                main.simulationSpeed = NormalSpeed;
            }
        }
    }
}
