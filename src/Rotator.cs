/*
 * A track trigger that, when armed and entered by the player or an "ImmortalCollider", scores a
 * point, spawns an obstacle and notifies the player. Toggle(true) arms it and plays its scale-in
 * animation. Toggle(false) parks it far away instead of deactivating it. Clearing the active flag
 * on the first hit limits each arming to one pass, and RotateArrow turns the arrow child to match
 * direction.
 */
using UnityEngine;
using SpinAce;

public class Rotator : MonoBehaviour
{
    public bool active;
    public GameMode nextGameMode;

    Animator animator;

    [SerializeField] Transform arrow;
    public RotatorDirection direction = RotatorDirection.Forward;

    /// <summary>
    /// Cached in Start for Toggle to use.
    /// </summary>
    Transform tr;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        tr = transform;
    }

    public void Toggle(bool state)
    {
        if (!state)
        {
            // Parking the object at a fixed far point keeps it and its components alive; active is
            // left unchanged.
            tr.position = new Vector3(0, -100, -100);
            return;
        }

        this.active = true;

        if (animator)
        {
            animator.SetTrigger("scaleIn");
        }
    }

    public void RotateArrow()
    {
        if (arrow)
        {
            switch(direction)
            {
                // Forward keeps the arrow's current rotation. The other cases set its local z
                // angle: Up 0, Left 90, Right -90, Down 180.
                case RotatorDirection.Forward:
                    break;
                case RotatorDirection.Up:
                    arrow.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                    break;
                case RotatorDirection.Left:
                    arrow.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                    break;
                case RotatorDirection.Right:
                    arrow.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                    break;
                case RotatorDirection.Down:
                    arrow.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                    break;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "ImmortalCollider" || 
            other.gameObject.tag == "Player")
        {
            if (active)
            {
                // Cleared first, so later trigger events during the same pass score nothing.
                active = false;

                SpinAceManager.GameEngine.Points++;

                SpinAceManager.ObstacleManager.SpawnObstacle(-1);
                SpinAceManager.Player.OnRotatorPass(this.gameObject);
            }
        }
    }
}
