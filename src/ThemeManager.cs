/*
 * Applies visual themes from themeItems, where each entry supplies a Colorway and a Sky. Start
 * registers this instance on SpinAceManager if none is set, picks a random entry with a sky and
 * applies it; NextTheme advances to the next entry with a sky, wrapping to 0. Both paths assign
 * Colorway before SkyMaterial. The Colorway setter refreshes colorway elements, fog colour and the
 * engine's obstacle colours; the SkyMaterial setter refreshes active material elements, replaces
 * the camera's tunnel particles and sets the skybox.
 */
using System;
using System.Collections.Generic;
using SpinAce;
using UnityEngine;

public class ThemeManager : MonoBehaviour {
    public Item[] themeItems;

    /// <summary>
    /// Starts at -1 so a NextTheme before Start lands on index 0.
    /// </summary>
    private int currentThemeID = -1;
    public List<ThemeMaterialElement> themeElements;
    public Sky skyMaterial;

    public Sky SkyMaterial {
        get => skyMaterial;
        set {
            skyMaterial = value;
            UpdateMaterialColors();

            // Without a main camera only the materials change; particles and skybox stay as they
            // were.
            if (SpinAceManager.MainCamera != null) {
                if (SpinAceManager.MainCamera.playingParticles != null &&
                    SpinAceManager.MainCamera.playingParticles.Length > 0) {
                    foreach (var particles in SpinAceManager.MainCamera.playingParticles) {
                        if (particles && particles.isPlaying) {
                            particles.Stop(false);
                        }
                    }
                }

                SpinAceManager.MainCamera.playingParticles = SkyMaterial.tunnelParticles;
                SpinAceManager.MainCamera.UpdateParticles();

                RenderSettings.skybox = value.rotatingTunnelMaterial;
            }
        }
    }

    public List<ColorwayElement> colorwayElements;
    public Colorway colorway;

    public void UpdateMaterialColors() {
        foreach (var element in themeElements) {
            // Inactive elements are skipped; one that has never been active picks up the sky from
            // its own Start.
            if (element.gameObject.activeSelf) {
                element.UpdateMaterial();
            }
        }
    }

    public void NextTheme() {
        do {
            // Needs at least one entry with skyMaterials, or the loop never ends. With three
            // entries the index runs 0, 1, 2, 0.
            currentThemeID = currentThemeID == themeItems.Length - 1 ? 0 : (currentThemeID + 1);
        } while (themeItems[currentThemeID].skyMaterials == null);

        Colorway = themeItems[currentThemeID].colorway;
        SkyMaterial = themeItems[currentThemeID].skyMaterials;
    }


    public Colorway Colorway {
        get {
            if (colorway == null) {
                colorway = new Colorway();
                return colorway;
            }

            return colorway;
        }
        set {
            colorway = value;

            if (colorwayElements != null && colorwayElements.Count > 0) {
                foreach (var element in colorwayElements) {
                    if (element) {
                        element.UpdateColors();
                    }
                }
            }

            RenderSettings.fogColor = value.primaryColor;
            SpinAceManager.GameEngine.colors = value.obstaclePrimaryColors;
            SpinAceManager.GameEngine.secondaryColors = value.obstacleSecondaryColors;
        }
    }

    private void Start() {
        if (SpinAceManager.ThemeManager == null) {
            SpinAceManager.ThemeManager = this;
        }

        do {
            // Random.Range with ints excludes the maximum, so with four entries this yields 0, 1
            // or 2; the same non-null sky rule as NextTheme applies.
            currentThemeID = UnityEngine.Random.Range(0, themeItems.Length - 1);
        } while (themeItems[currentThemeID].skyMaterials == null);

        // Applied once a theme with a sky is picked, as NextTheme does.
        Colorway = themeItems[currentThemeID].colorway;
        SkyMaterial = themeItems[currentThemeID].skyMaterials;
    }
}
