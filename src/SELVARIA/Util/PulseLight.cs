/*
 * Each frame, pulses the attached Light's intensity between 2 and 10 along a sine of time.
 */
using UnityEngine;

namespace SELVARIA.Util
{
    public class PulseLight : MonoBehaviour
    {
        void Update()
        {
            var val = Mathf.Sin(Time.time)/2.0f + 0.5f;
            Logger.Log(val);
            GetComponent<Light>().intensity = Mathf.Lerp(2.0f, 10.0f, val);
        }
    }
}
