/*
 * While playing in Normal mode, checks every 0.3 seconds whether the camera is nearer than
 * transparentDistanceMax and swaps the mesh to transparentMaterial, restoring the saved material
 * once the camera is no longer nearer. The check restarts itself as a new coroutine after each
 * wait.
 */
using System.Collections;
using UnityEngine;
using SpinAce;

public class PlayerTransparency : MonoBehaviour
{
    private bool transparent = false;

    private float checkWaitTime = 0.3f;
    private float minTransparentRotation = 80, maxTransparentRotation = 100f;
    [SerializeField]
    private float transparentDistanceMax = 0f;

    [SerializeField]
    private Material transparentMaterial;
    private Material solidMaterial;
    MeshRenderer meshRenderer;
    Transform tr;

    void Start()
    {
        tr = gameObject.transform;
        meshRenderer = GetComponent<MeshRenderer>();
        StartCoroutine(TransparencyCheck());
    }

    IEnumerator TransparencyCheck()
    {
        if ((SpinAceManager.GameState == GameState.Playing && SpinAceManager.GameMode == GameMode.Normal) && ((Vector3.Distance(tr.position, SpinAceManager.MainCamera.tr.position) > transparentDistanceMax && transparent == true) || Vector3.Distance(tr.position, SpinAceManager.MainCamera.tr.position) < transparentDistanceMax && transparent == false) )
        {
            ToggleTransparency();
        }

        yield return new WaitForSeconds(checkWaitTime);

        StartCoroutine(TransparencyCheck());
    }

    void ToggleTransparency()
    {
        if (transparent)
        {
            meshRenderer.material = solidMaterial;
        }
        else
        {
            // Saved at the moment of switching, so the material in use then comes back later.
            solidMaterial = meshRenderer.material;
            meshRenderer.material = transparentMaterial;
        }

        transparent = !transparent;
    }
}
