/*
 * Drives one obstacle the player passes through: activation and parking out of view, optional
 * rotation, the pass animation and particles, and scoring on trigger contact. Toggle(true) arms
 * the obstacle and rolls whether it spins. Update advances the rotation while the game engine
 * allows obstacles to move. OnTriggerEnter scores once per activation, asks ObstacleManager for
 * another obstacle and stops any rotation. Animator speed and rotation rate both follow the game
 * engine's speed multiplier.
 */
using UnityEngine;
using SpinAce;

public class Obstacle : MonoBehaviour
{
    [SerializeField]
    /// <summary>
    /// Animation collider component
    /// </summary>
    private ObstacleAnimation animationCollider;

    [SerializeField]
    private string onPassedParameterName = "win";

    [SerializeField]
    private string idleParameterName = "idle";

    [SerializeField]
    /// <summary>
    /// Particles to be played when the obstacle is passed
    /// </summary>
    private ParticleSystem[] particles;

    [SerializeField]
    private MinimalistShaderColorLerp[] colorChangers;

    [SerializeField]
    private Material ringMaterial;

    /// <summary>
    /// Should it rotate after passing
    /// </summary>
    public bool shouldRotate;
    /// <summary>
    /// Rotation state shared by Rotate and Update: t runs from 0 to 1 per sweep, startRotZ is the
    /// sweep's starting angle and rotZ its offset.
    /// </summary>
    private float rotZ;
    private float startRotZ;
    private bool rotatingEffect;
    private bool rotatingConst;
    private float t;

    public bool active;
    private Animator animator;
    private Transform tr;
    private int chance;

    private void Start()
    {
        animator = GetComponent<Animator>();
        // The tr cached here is used by Toggle, Update and Rotate.
        tr = transform;
    }

    public void UpdateColors()
    {
        if (colorChangers.Length > 0)
        {
            foreach (MinimalistShaderColorLerp colorChanger in colorChangers)
            {
                colorChanger.UpdateColor();
            }
        }
    }

    public void Toggle(bool state)
    {
        if (state == false)
        {
            active = false;

            if (animator)
                animator.StopPlayback();

            // An inactive obstacle is parked at this fixed point out of view rather than disabled.
            tr.position = new Vector3(0, -100, -100);
        }

        else
        {
            if (particles.Length > 0)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    if (particles[i])
                        particles[i].Stop();
                }
            }

            active = true;
            animationCollider.Reset();

            if (animator)
            {
                animator.SetTrigger("scaleIn");

                animator.speed = SpinAceManager.GameEngine.SpeedMultiplier;
            }
            
            // Random.Range with ints excludes the max, so chance runs from 0 to 9. A 0 or 1 (20%)
            // starts a constant spin now, a 2 or 3 (20%) allows one sweep on a later Rotate call,
            // and 4 to 9 changes nothing.
            chance = Random.Range(0, 10);

            if (chance < 2)
            {
                Rotate(true);
            }

            else if (chance < 4)
            {
                shouldRotate = true;
            }

            UpdateColors();

            if (ringMaterial)
                ringMaterial.SetColor("_SpecColor", SpinAceManager.ThemeManager.Colorway.primaryColorDark);
        }
    }

    void Update()
    {
        if (SpinAceManager.GameEngine.CanObstaclesMove())
        {
            if (rotatingEffect)
            {
                // At multiplier 1, a sweep of up to 45 degrees takes about 1.43 seconds (1 / 0.7).
                t += 0.7f * Time.deltaTime * SpinAceManager.GameEngine.SpeedMultiplier;

                if (t < 1)
                {
                    tr.rotation = Quaternion.Euler(tr.rotation.eulerAngles.x, tr.rotation.eulerAngles.y, Mathf.Lerp(startRotZ, startRotZ + rotZ, t));
                }

                else
                {
                    rotatingEffect = false;
                    t = 0;
                }
            }

            else if (rotatingConst)
            {
                // A constant spin turns 30 degrees about every 3.33 seconds at multiplier 1, then
                // restarts from the current angle, so it keeps going.
                t += 0.3f * Time.deltaTime * SpinAceManager.GameEngine.SpeedMultiplier;

                if (t < 1)
                {
                    tr.rotation = Quaternion.Euler(tr.rotation.eulerAngles.x, tr.rotation.eulerAngles.y, Mathf.Lerp(startRotZ, startRotZ + 30, t));

                }
                else
                {
                    startRotZ = tr.rotation.eulerAngles.z;
                    t = 0;
                }
            }
        }
    }

    public void Rotate(bool constant = false)
    {
        // A one-off sweep needs shouldRotate, which Toggle's roll sets; a constant spin ignores
        // it.
        if (!constant && !shouldRotate)
        {
            return;
        }

        if (!constant)
        {
            rotZ = Random.Range(-45f, 45f);
            startRotZ = tr.rotation.eulerAngles.z;
            t = 0;

            rotatingEffect = true;
            rotatingConst = false;
        }

        else
        {
            startRotZ = tr.rotation.eulerAngles.z;
            rotatingConst = true;
            rotatingEffect = false;
        }
    }

    public void PlayIdle()
    {
        if (animator)
            animator.SetTrigger(idleParameterName);

        if (particles.Length > 0)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                if (particles[i])
                    particles[i].Stop();
            }
        }
    }

    public void AnimateOnPassed()
    {
        if (animator)
        {
            animator.speed = SpinAceManager.GameEngine.SpeedMultiplier;
            animator.SetTrigger(onPassedParameterName);
        }

        if (particles.Length > 0)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                if (particles[i])
                    particles[i].Play();
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "ImmortalCollider" || other.gameObject.tag == "Player")
        {
            // Clearing active first means each activation scores once, and a player with gravity
            // on does not score.
            if (active && !SpinAceManager.Player.rigidBody.useGravity)
            {
                active = false;

                SpinAceManager.GameEngine.Points++;
                
                SpinAceManager.ObstacleManager.SpawnObstacle(-1);
                SpinAceManager.Player.OnObstaclePass(gameObject);

                // Rotation stops and shouldRotate is cleared, so a later Rotate call on this
                // obstacle does nothing until Toggle rolls again.
                rotatingEffect = false;
                rotatingConst = false;
                shouldRotate = false;
                t = 0;
            }
        }
    }
}
