/*
 * Keeps a fixed pool of crystal objects and places them on request. StartGame parks each pooled
 * object at z 5, resets and hides it, then empties the active list. SpawnCrystal picks a random
 * unused crystal while any remain and otherwise moves the oldest active one to the new position.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrystalManager : MonoBehaviour
{
    [SerializeField]
    private GameObject[] crystalPrefabs;
    [SerializeField]
    private List<GameObject> activeCrystals = new List<GameObject>();
    private int crystalID;
    private GameObject crystal;

    void Awake()
    {
        SpinAce.SpinAceManager.CrystalManager = this;
    }

    void Start()
    {
        activeCrystals.Clear();
    }

    public void StartGame()
    {
        // The pool is reset only when crystals are assigned; otherwise the active list is left as
        // it is.
        if (crystalPrefabs != null && crystalPrefabs.Length != 0)
        {
            foreach (GameObject crystalPrefab in crystalPrefabs)
            {
                crystalPrefab.transform.position = new Vector3(0f, 0f, 5f);
                crystalPrefab.GetComponent<Crystal>().Reset();
                crystalPrefab.SetActive(false);
            }

            activeCrystals.Clear();
        }
    }

    public void SpawnCrystal(Vector3 position)
    {
        if (activeCrystals.Count < crystalPrefabs.Length)
        {
            // Random picks repeat until the index is not active and its object carries a Crystal.
            do
            {
                crystalID = UnityEngine.Random.Range(0, crystalPrefabs.Length);
            }
            while (activeCrystals.Contains(crystalPrefabs[crystalID]) || !crystalPrefabs[crystalID].GetComponent<Crystal>());

            crystal = crystalPrefabs[crystalID];

            crystal.SetActive(true);
            crystal.transform.position = position;
            crystal.GetComponent<Crystal>().Reset();

            activeCrystals.Add(crystal);
        }
        else
        {
            // Oldest first: with 4 pooled crystals, the fifth spawn moves the first one placed,
            // which is then re-added as the newest.
            crystal = activeCrystals[0];
            activeCrystals.RemoveAt(0);

            crystal.SetActive(true);
            crystal.GetComponent<Crystal>().Reset();
            crystal.transform.position = position;

            activeCrystals.Add(crystal);
        }
    }
}
