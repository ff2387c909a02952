/*
 * Sets the Image's sprite to the next one in order, wrapping after the last, or to a given index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSpriteSwap : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprites;

    /// <summary>
    /// With 3 sprites, the first argument-free call shows index 2 and the next shows 0.
    /// </summary>
    private int currentSpriteID = 1;

    private Image imageComponent;
    private Button buttonComponent;

    void Start()
    {
        imageComponent = GetComponent<Image>();
    }

    public void ChangeSprite(int id = -1)
    {
        if (id == -1)
        {
            if (sprites.Length > currentSpriteID + 1)
            {
                currentSpriteID++;
            }
            else
            {
                currentSpriteID = 0;
            }
        }
        else
        {
            if (sprites.Length > id)
            {
                currentSpriteID = id;
            }
            else
            {
                // The sprite index stays unchanged after this log.
                Debug.Log("You have tried setting the wrong iconID for " + gameObject.name);
            }
        }

        // Before Start runs this is null, so the index still advances but no sprite is set.
        if (imageComponent)
        {
            imageComponent.sprite = sprites[currentSpriteID];
        }
    }
}
