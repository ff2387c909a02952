/*
 * A serializable set of theme colors: four UI accents defaulting to red, black, cyan and black,
 * and two obstacle color lists. The constructor creates both lists empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Colorway
{
    public Color primaryColor = Color.red;
    public Color primaryColorDark = Color.black;
    public Color secondaryColor = Color.cyan;
    public Color secondaryColorDark = Color.black;

    public List<Color> obstaclePrimaryColors;
    public List<Color> obstacleSecondaryColors;

    public Colorway()
    {
        this.primaryColor = Color.red;
        this.primaryColorDark = Color.black;
        this.secondaryColor = Color.cyan;
        this.secondaryColorDark = Color.black;
        this.obstaclePrimaryColors = new List<Color>();
        this.obstacleSecondaryColors = new List<Color>();
    }
}
