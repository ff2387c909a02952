/*
 * Keeps a fixed pool of boost objects and places them on request. StartGame parks each pooled
 * object at z 5, resets and hides it, then empties the active list. SpawnBoost picks a random
 * unused object while any remain and otherwise recycles the oldest active one. At most
 * boostPrefabs.Length boosts are out at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoostManager : MonoBehaviour
{
    [SerializeField]
    private GameObject[] boostPrefabs;

    private int boostID;
    private GameObject boost;
    [SerializeField]
    private List<GameObject> activeBoosts = new List<GameObject>();

    void Awake()
    {
        SpinAce.SpinAceManager.BoostManager = this;
    }

    void Start()
    {
        activeBoosts.Clear();
    }

    public void StartGame()
    {
        if (boostPrefabs != null && boostPrefabs.Length != 0)
        {
            foreach (GameObject boostPrefab in boostPrefabs)
            {
                boostPrefab.transform.position = new Vector3(0f, 0f, 5f);
                boostPrefab.GetComponent<Boost>().Reset();
                boostPrefab.SetActive(false);
            }

            activeBoosts.Clear();
        }
    }

    public void SpawnBoost(Vector3 position)
    {
        if (activeBoosts.Count < boostPrefabs.Length)
        {
            // Random picks repeat until the index is not active and its object carries a Boost.
            do
            {
                boostID = UnityEngine.Random.Range(0, boostPrefabs.Length);
            }
            while (activeBoosts.Contains(boostPrefabs[boostID]) || !boostPrefabs[boostID].GetComponent<Boost>());

            boost = boostPrefabs[boostID];
            boost.SetActive(true);
            boost.transform.position = position;
            boost.GetComponent<Boost>().Reset();

            activeBoosts.Add(boost);
        }
        else
        {
            // Oldest first: with 3 pooled objects, the fourth spawn moves the first one placed.
            boost = activeBoosts[0];
            activeBoosts.RemoveAt(0);

            boost.SetActive(true);
            boost.GetComponent<Boost>().Reset();
            boost.transform.position = position;

            // Re-adding at the end marks this object as the newest.
            activeBoosts.Add(boost);
        }
    }
}
