/*
 * Oscillates the attached Light's range every frame around basevalue, by ammount, at a rate set by
 * speed.
 */
using UnityEngine;

public class PulsingLight : MonoBehaviour
{
    Light light;
    public float basevalue;
    public float speed;
    public float ammount;


    void Start()
    {
        light = GetComponent<Light>();
    }

    private void LateUpdate()
    {
        light.range = basevalue + Mathf.Sin(Time.time * speed) * ammount;
    }

}
