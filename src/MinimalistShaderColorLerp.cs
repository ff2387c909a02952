/*
 * Copies the game engine's current obstacle colour, primary or secondary depending on
 * primaryColor, and the theme's dark primary colour into this object's material.
 * Obstacle.UpdateColors calls UpdateColor on each instance.
 */
using UnityEngine;
using SpinAce;

public class MinimalistShaderColorLerp : MonoBehaviour
{
    public bool primaryColor = true;
    Material objectMaterial;

    // Use this for initialization
    void Start ()
    {
        objectMaterial = gameObject.GetComponent<MeshRenderer>().material;
    }

    public void UpdateColor()
    {
        if (primaryColor)
            objectMaterial.SetColor("_Color", SpinAceManager.GameEngine.currentObstacleColor);

        else
            objectMaterial.SetColor("_Color", SpinAceManager.GameEngine.currentObstacleSecondaryColor);

        objectMaterial.SetColor("_SpecColor", SpinAceManager.ThemeManager.Colorway.primaryColorDark);
    }
}
