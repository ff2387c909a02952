/*
 * Colors a UI Text or Image with one accent from the current theme's Colorway. Start finds the
 * components and applies the color once. UpdateColors reads the colorway from ThemeManager again
 * on every call, so a repeat call after a theme change recolors the element. When both a Text and
 * an Image are present, only the Text is colored.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorwayElement : MonoBehaviour
{
    public SpinAce.ColorwayAccent accent;

    private Text textComponent;
    private Image imageComponent;

    private Colorway colorway;

    void Start()
    {
        textComponent = gameObject.GetComponent<Text>();
        imageComponent = gameObject.GetComponent<Image>();

        UpdateColors();
    }

    public void UpdateColors()
    {
        // The colorway is read fresh on every call instead of cached from Start.
        this.colorway = SpinAce.SpinAceManager.ThemeManager.Colorway;
        // Before Start runs, both components are null, so a call here changes nothing.
        if (textComponent)
        {
            // An accent that matches none of these cases leaves the color as it is.
            switch (accent)
            {
                case SpinAce.ColorwayAccent.PrimaryColor:
                    textComponent.color = colorway.primaryColor;
                    break;

                case SpinAce.ColorwayAccent.PrimaryColorDark:
                    textComponent.color = colorway.primaryColorDark;
                    break;

                case SpinAce.ColorwayAccent.SecondaryColor:
                    textComponent.color = colorway.secondaryColor;
                    break;

                case SpinAce.ColorwayAccent.SecondaryColorDark:
                    textComponent.color = colorway.secondaryColorDark;
                    break;
            }
        }
        else
        {
            // The Image is used only when no Text component was found.
            if (imageComponent)
            {
                switch (accent)
                {
                    case SpinAce.ColorwayAccent.PrimaryColor:
                        imageComponent.color = colorway.primaryColor;
                        break;

                    case SpinAce.ColorwayAccent.PrimaryColorDark:
                        imageComponent.color = colorway.primaryColorDark;
                        break;
                    case SpinAce.ColorwayAccent.SecondaryColor:
                        imageComponent.color = colorway.secondaryColor;
                        break;

                    case SpinAce.ColorwayAccent.SecondaryColorDark:
                        imageComponent.color = colorway.secondaryColorDark;
                        break;
                }
            }
        }
    }
}
