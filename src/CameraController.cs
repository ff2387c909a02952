/*
 * Drives the main camera between its menu pose and play. ResetPosition puts it at a fixed menu
 * pose. StartGame can play the intro animation and wait out its clip, then places the camera at
 * the player's ground position plus the player camera offset, with zero rotation. While move is
 * true and the state is Playing, Update pushes the camera forward at the engine's speed
 * multiplier. The class also turns the directional light to face against the player's yaw, plays
 * obstacle-pass particles, toggles ambient particles by game state, and runs a half-second shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SpinAce;

public class CameraController : MonoBehaviour
{
    [SerializeField]
    private Vector3 startMenuPosition = new Vector3(0.26f, 0.06f, -0.56f);

    [SerializeField]
    private Vector3 startMenuRotation = new Vector3(7.257f, 232.118f, 1.934f);

    [SerializeField]
    private Transform directionalLight;

    [SerializeField]
    private ParticleSystem[] obstaclePassParticles;

    [SerializeField]
    private ParticleSystem[] obstaclePassShieldParticles;
    public ParticleSystem[] playingParticles;

    public Vector3 secondChancePosition;

    [SerializeField]
    private CameraShaker cameraShaker;

    /// <summary>
    /// ToggleMoving sets this flag, and StartGame sets it back to true.
    /// </summary>
    private bool move = true;

    private bool cameraAnimation;

    public Transform tr;
    public Animator animator;

    void Awake()
    {
        SpinAceManager.MainCamera = this;
    }

    void Start()
    {
        //Get animator
        animator = GetComponent<Animator>();

        this.tr = gameObject.transform;

        // These run once at start so the light and the ambient particles match the current state.
        DirectionalLightUpdate();
        UpdateParticles();
    }

    public void PlayObstaclePassed()
    {
        // Immortal players get the shield set of pass particles instead of the normal set.
        if (SpinAceManager.Player.Immortal)
        {
            if (obstaclePassShieldParticles.Length != 0)
            {
                for (int i = 0; i < obstaclePassShieldParticles.Length; i++)
                {
                    if (obstaclePassShieldParticles[i])
                    {
                        // Passing false plays only this system, not its child systems.
                        obstaclePassShieldParticles[i].Play(false);
                    }
                }
            }
        }
        else
        {
            if (obstaclePassParticles.Length != 0)
            {
                for (int i = 0; i < obstaclePassParticles.Length; i++)
                {
                    if (obstaclePassParticles[i])
                    {
                        obstaclePassParticles[i].Play(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the length in seconds of layer 0's current clip, 0 when there is none, and StartGame
    /// waits that long.
    /// </summary>
    public float GetWaitLength()
    {
        if (animator)
        {
            AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
            return clipInfo.Length > 0 ? clipInfo[0].clip.length : 0f;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// The Playing state plays the ambient particles; any other state stops them.
    /// </summary>
    public void UpdateParticles()
    {
        // An empty array leaves nothing to toggle.
        if (playingParticles.Length == 0)
        {
            return;
        }

        if (SpinAceManager.GameState == GameState.Playing)
        {
            for (int i = 0; i < playingParticles.Length; i++)
            {
                if (playingParticles[i])
                {
                    playingParticles[i].Play(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < playingParticles.Length; i++)
            {
                if (playingParticles[i])
                {
                    playingParticles[i].Stop(false);
                }
            }
        }
    }

    public void Shake()
    {
        StartCoroutine(CamShake());
    }

    private IEnumerator CamShake()
    {
        // Without a shaker, the coroutine ends at once.
        if (cameraShaker)
        {
            cameraShaker.enabled = true;
            // The shaker runs for exactly the time waited below and is then switched off.
            cameraShaker.shakeDuration = 0.5f;
            yield return new WaitForSeconds(cameraShaker.shakeDuration);
            cameraShaker.enabled = false;
        }
    }

    public IEnumerator StartGame(bool cameraAnimation)
    {
        this.cameraAnimation = cameraAnimation;

        if (animator && cameraAnimation)
        {
            animator.enabled = true;
            animator.Play(0);

            yield return new WaitForSeconds(GetWaitLength());

            // Disabling the animator stops it from writing the transform, so the position set
            // below stays.
            animator.enabled = false;
        }

        // Height is flattened to 0, so only the player's x and z carry over.
        Vector3 playerPos = new Vector3(SpinAceManager.Player.tr.position.x, 0, SpinAceManager.Player.tr.position.z);

        tr.position = playerPos + PlayerController.playerCamDistance;

        tr.rotation = Quaternion.Euler(Vector3.zero);

        DirectionalLightUpdate();

        // Update only moves the camera while the state is Playing.
        this.move = true;
    }

    public void ResetPosition()
    {
        if (!tr)
        {
            tr = gameObject.transform;
        }

        // The menu pose comes from the serialized fields, not from the current player.
        tr.position = startMenuPosition;
        tr.rotation = Quaternion.Euler(startMenuRotation);
    }

    public void ToggleMoving(bool state)
    {
        move = state;
    }

    public void DirectionalLightUpdate()
    {
        // Nothing happens until the light, the player and the player's transform all exist.
        if (directionalLight == null || SpinAceManager.Player == null || SpinAceManager.Player.tr == null)
        {
            return;
        }

        // Light yaw is the player's yaw minus 180; a player at 30 degrees gives -150, the same as
        // 330.
        directionalLight.rotation = Quaternion.Euler(new Vector3(directionalLight.rotation.eulerAngles.x, SpinAceManager.Player.tr.rotation.eulerAngles.y - 180f, directionalLight.rotation.eulerAngles.z));
    }

    void Update()
    {
        if (move)
        {
            if (SpinAceManager.GameState == GameState.Playing)
            {
                // Follows the player forward during play at the engine's speed multiplier, scaled
                // by frame time.
                tr.localPosition += transform.forward * Time.deltaTime * SpinAceManager.GameEngine.SpeedMultiplier;
            }
        }
    }
}
