/*
 * Sets a random intensity from 0 to 3 on the attached Light through a 0.1 second loopable timer,
 * and a 5 second timer then destroys this component.
 */
using UnityEngine;
 
/// <summary>
/// Simple blue light flicker effect.
/// </summary>
[RequireComponent( typeof( Light ) )]
 
public class BlueLightFlicker : MonoBehaviour
{
    Light mPointLight;
 
 
    void Start()
    {
        mPointLight = gameObject.GetComponent< Light >();

        Timers.TimersManager.SetLoopableTimer(this, 0.1f, ChangeIntensity);

        Timers.TimersManager.SetTimer(this, 5.0f, () => {
           Destroy(this);
        }
        );
    }
 
    void ChangeIntensity()
    {
        mPointLight.intensity = Random.Range( 0.0f, 3.0f );
    }
}
