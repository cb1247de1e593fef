/*
 * Draws a smoothed frame-time and frame-rate readout in the top-left corner, coloured against
 * thresholds taken from the target frame rate; Update smooths and OnGUI reads.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    float fpsWarn;
    float fpsBad;

    // Use this for initialization
    void Awake()
    {
        // With a target of 60, the text turns yellow at 51 fps or below and red at 30 or below.
        fpsWarn = UnityEngine.Application.targetFrameRate * 0.85f;
        fpsBad = UnityEngine.Application.targetFrameRate * 0.5f;
			
    }

    // Update is called once per frame
    void Update()
    {
        // Moves 10% toward the latest frame time each frame, so 0.016 followed by a 0.026 frame
        // gives 0.017.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
        GUIStyle style = new GUIStyle();
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;

        if (fps > fpsWarn) {            
            style.normal.textColor = Color.green;
        } else if (fps > fpsBad) {                        
            style.normal.textColor = Color.yellow;
        } else {
            style.normal.textColor = Color.red;
        }



        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
