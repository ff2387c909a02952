/*
 * Tells the parent obstacle to animate as passed when a qualifying collider enters this trigger.
 */
using UnityEngine;

public class ObstacleAnimation : MonoBehaviour
{
    bool active;
    [SerializeField] Obstacle parent;

    private void OnTriggerEnter(Collider other)
    {
        // && binds before ||, so ImmortalCollider fires even when inactive, while Player needs
        // active, which starts false until Reset.
        if (other.tag == "ImmortalCollider" || other.tag == "Player" && active)
        {
            active = false;
            parent.AnimateOnPassed();
        }
    }

    public void Reset()
    {
        this.active = true;
    }
}
