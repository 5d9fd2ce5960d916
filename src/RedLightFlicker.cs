/*
 * Caches the attached Light on Start and exposes ChangeIntensity, which sets a random intensity
 * from 0 to 3 each time it is called.
 */
using UnityEngine;
 
/// <summary>
/// Simple red light flicker effect.
/// </summary>
[RequireComponent( typeof( Light ) )]
public class RedLightFlicker : MonoBehaviour
{
    Light mPointLight;
 
 
    void Start()
    {
        mPointLight = gameObject.GetComponent< Light >();
    }

    public void ChangeIntensity()
    {
        mPointLight.intensity = Random.Range( 0.0f, 3.0f );
    }
}
