/*
 * A spinning pickup that makes the player immortal when touched by an object tagged Player or
 * ImmortalCollider. The first touch plays its particles and hides its listed objects, and Update
 * stops spinning it from then on. Reset undoes all of this, which lets BoostManager reuse the same
 * object.
 */
using UnityEngine;

public class Boost : MonoBehaviour
{
    private bool picked;

    private Transform tr;

    [SerializeField]
    private ParticleSystem[] particles;

    [SerializeField]
    private GameObject[] gameObjects;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "ImmortalCollider" || other.gameObject.tag == "Player")
        {
            if (!picked)
            {
                // The flag is set before OnPickup so further triggers do nothing until Reset.
                picked = true;
                OnPickup();
            }
        }
    }

    void OnPickup()
    {
        SpinAce.SpinAceManager.Player.Immortal = true;

        if (particles.Length != 0)
        {
            foreach (ParticleSystem particle in particles)
            {
                particle.Play();
            }
        }

        if (gameObjects.Length != 0) 
        {
            foreach (GameObject current in gameObjects)
            {
                current.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (picked)
        {
            return;
        }

        if (!tr)
        {
            tr = gameObject.transform;
        }

        // Adds 2 degrees of yaw per frame, so the spin speed follows the frame rate.
        tr.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y + 2f, transform.rotation.eulerAngles.z);
    }

    public void Reset()
    {
        picked = false;

        if (gameObjects.Length != 0)
        {
            foreach (GameObject current in gameObjects)
            {
                current.SetActive(true);
            }
        }

        if (particles.Length != 0)
        {
            foreach (ParticleSystem particle in particles)
            {
                particle.Stop();
            }
        }
    }
}
