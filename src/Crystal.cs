/*
 * A spinning collectible. The first touch by an object tagged Player or ImmortalCollider adds one
 * to the engine's crystal count and plays the pickup sound and particles. It also hides the
 * crystal's visual objects and passes the pickup position to the UI manager. Update spins it until
 * it is picked, and Reset makes it collectable again so CrystalManager can reuse it.
 */
using UnityEngine;

public class Crystal : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem[] particles;
    [SerializeField]
    private GameObject[] gameObjects;

    private bool picked;

    private Transform tr;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "ImmortalCollider" || other.gameObject.tag == "Player")
        {
            if (!picked)
            {
                // Setting the flag first means each crystal counts once until Reset, even if
                // several colliders touch it.
                picked = true;

                SpinAce.SpinAceManager.GameEngine.Crystals++;
                SpinAce.SpinAceManager.SoundManager.PlayOnCrystalPickup();

                OnPickup();
            }
        }
    }

    void OnPickup()
    {
        if (particles.Length != 0)
        {
            foreach(ParticleSystem particle in particles)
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

        // The UI manager receives the crystal's world position at the moment of pickup.
        SpinAce.SpinAceManager.UIManager.ToggleCrystal(true, transform.position);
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

        // Spin is 2 degrees of yaw per frame, so it depends on frame rate.
        tr.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y + 2f, transform.rotation.eulerAngles.z);
    }

    public void Reset()
    {
        picked = false;

        if (gameObjects.Length != 0)
        {
            foreach (GameObject obj in gameObjects)
            {
                obj.SetActive(true);
            }
        }

        if (particles.Length != 0)
        {
            foreach(ParticleSystem particle in particles)
            {
                particle.Stop();
            }
        }
    }
}
