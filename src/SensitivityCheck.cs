/*
 * A test widget for swipe sensitivity. Slider changes set GameEngine.swipeMultiplier and save it.
 * While active, the attached rect spins each frame by the Swipe component's value, so the user can
 * feel the setting. Each slider change resets the rotation to zero and holds off spinning for half
 * a second.
 */
using UnityEngine;
using UnityEngine.UI;

using SpinAce;

public class SensitivityCheck : MonoBehaviour
{

    [SerializeField] Slider sensitivitySlider;
    [SerializeField] Text sensitivityText;
    Swipe swipeControls;

    bool active;
    /// <summary>
    /// Time of the last slider change; Update waits until 0.5 s after it.
    /// </summary>
    float lastPressTime;

    public void Toggle(bool state)
    {
        active = state;
    }

    // Start is called before the first frame update
    void Start()
    {
        active = false;
        swipeControls = GetComponent<Swipe>();
        // The slider and label are initialised only when a save exists.
        if (SpinAceManager.PlayerSave != null)
        {
            if (sensitivitySlider)
                sensitivitySlider.value = SpinAceManager.PlayerSave.sensitivity;
            if (sensitivityText)
                sensitivityText.text = "Sensitivity: " + SpinAceManager.GameEngine.swipeMultiplier.ToString("0.00");
        }
    }

    public void UpdateSwipeMultiplier()
    {
        lastPressTime = Time.time;
        transform.rotation = Quaternion.Euler(Vector3.zero);
        if (sensitivitySlider)
        {
            // The live multiplier changes even without a save; only persisting needs PlayerSave.
            SpinAceManager.GameEngine.swipeMultiplier = sensitivitySlider.value;

            if (SpinAceManager.PlayerSave != null)
            {
                SpinAceManager.PlayerSave.sensitivity = SpinAceManager.GameEngine.swipeMultiplier;
                SpinAceManager.SavePlayerData();
            }
        }

        if (sensitivityText)
        {
            // "0.00" always shows two decimals, for example 1.5 becomes "1.50".
            sensitivityText.text = "Sensitivity: " + SpinAceManager.GameEngine.swipeMultiplier.ToString("0.00");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (active && Time.time > lastPressTime + 0.5f)
        {
            Rotate(swipeControls.GetSwipeValue());
        }
    }

    void Rotate(float swipeValue)
    {
        
        // Adds the swipe value in degrees to the z angle. For example, z 350 plus 20 gives 370,
        // which Euler treats as 10.
        GetComponent<RectTransform>().rotation = Quaternion.Euler(GetComponent<RectTransform>().rotation.eulerAngles + new Vector3(0, 0, swipeValue));
    }
}
