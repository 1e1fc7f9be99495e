/*
 * Every five seconds, gives the attached ConstantMotion a random non-Off rotation mode and a
 * random speed of 50–300 in either direction.
 */
using UnityEngine;
using Klak.Motion;

public class RandomizeConstantMotion : MonoBehaviour
{
    ConstantMotion cm;
    float randomizeEveryNSeconds = 5f; 
    System.Random random = new System.Random();

    // Start is called before the first frame update
    void Start()
    {
        InvokeRepeating("Rand", randomizeEveryNSeconds, randomizeEveryNSeconds);
    }

    void Rand()
    {
        ConstantMotion.RotationMode randomMode = RandomMode();

        // Off is rejected by drawing again until another mode comes up.
        if(randomMode == ConstantMotion.RotationMode.Off)
        {
            Rand();
            return;
        }

        GetComponent<ConstantMotion>().rotationMode = randomMode;

        float randomSpeed = Random.Range(50f, 300f);
        float flip = Random.value;

        // Half the time the speed is negated, reversing the spin.
        if(flip < .5f)
        {
            randomSpeed = -randomSpeed;
        }

        GetComponent<ConstantMotion>().rotationSpeed = randomSpeed;
    }

    ConstantMotion.RotationMode RandomMode()
    {
        System.Array values = System.Enum.GetValues(typeof(ConstantMotion.RotationMode));
        // Each declared enum value is equally likely.
        return (ConstantMotion.RotationMode)values.GetValue(random.Next(values.Length));
    }
}
