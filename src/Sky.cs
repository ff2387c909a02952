/*
 * Theme assets copied onto theme shop elements: two tunnel materials and the tunnel particle
 * systems.
 */
using UnityEngine;

[System.Serializable]
public class Sky
{
    public Material forwardTunnelMaterial;
    public Material rotatingTunnelMaterial;
    public ParticleSystem[] tunnelParticles;
}
