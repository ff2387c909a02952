/*
 * A serializable catalogue record for a shop avatar or theme: sprites, price, start ownership,
 * achievement, sky materials and colorway.
 */
using UnityEngine;

[System.Serializable]
public class Item
{
    public int itemID;
    public string name = "No name";
    public Sprite image;
    public Sprite buttonIcon;
    public GameObject objectPrefab;
    public int price = 1;
    public bool ownedAtStart;
    public Achievement achievement;

    public Sky skyMaterials = new Sky();

    public int originalSkinColorwayID = -1;

    public Colorway colorway = new Colorway();


}
