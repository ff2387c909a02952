/*
 * Shows one of the icons, either the next in order or a given index, and hides the rest.
 */
using UnityEngine;

public class ButtonIconSwap : MonoBehaviour
{
    [SerializeField]
    private GameObject[] icons;

    /// <summary>
    /// Starting at 1 means the first argument-free call moves to index 2. With only 2 icons it
    /// wraps to 0, since 1 + 1 is not less than 2.
    /// </summary>
    private int currenticonID = 1;

    public void ChangeIcon(int id = -1)
    {
        if (id == -1)
        {
            if (icons.Length > currenticonID + 1)
            {
                currenticonID++;
            }
            else
            {
                currenticonID = 0;
            }
        }
        else
        {
            if (icons.Length > id)
            {
                currenticonID = id;
            }
            else
            {
                // An out-of-range id only logs; the current icon is shown again.
                Debug.Log("You have tried setting the wrong iconID for " + gameObject.name);
            }
        }

        icons[currenticonID].SetActive(true);

        foreach (GameObject current in icons)
        {
            if (current != icons[currenticonID])
            {
                current.SetActive(false);
            }
        }
    }
}
