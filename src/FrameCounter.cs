/*
 * Shows frames per second, computed from a smoothed frame time that ignores time scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrameCounter : MonoBehaviour
{
    [SerializeField]
    private Text text;

    private float deltaTime;

    void Update()
    {
        // Each frame moves the average 10% toward the latest frame time: an average of 0.02 s with
        // a 0.03 s frame gives 0.021 s, shown as about 47.6 fps.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;

        if (text)
        {
            text.text = (1.0f / deltaTime).ToString() + " fps";
        }
    }
}
