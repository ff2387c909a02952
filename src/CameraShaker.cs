using UnityEngine;

/// <summary>
/// Shakes the camera while enabled and shakeDuration is left; CameraController.CamShake enables it,
/// sets the duration and disables it again.
/// </summary>
public class CameraShaker : MonoBehaviour
{
    public float shakeDuration;

    [SerializeField]
    private float shakeAmount = 0.02f;

    private Vector3 originalPosition;

    void OnEnable()
    {
        originalPosition = transform.localPosition;
    }

    void Update()
    {
        if (shakeDuration > 0)
        {
            transform.localPosition = originalPosition + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shakeAmount;
            shakeDuration -= Time.deltaTime;
        }
        else
        {
            transform.localPosition = originalPosition;
        }
    }

    void OnDisable()
    {
        transform.localPosition = originalPosition;
    }
}
