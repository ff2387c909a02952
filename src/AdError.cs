/*
 * A MonoBehaviour component whose Start and Update callbacks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdError : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
