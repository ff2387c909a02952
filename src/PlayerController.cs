/*
 * Runs the player during a run: each physics step, swipe or arrow input rolls it about its own
 * forward axis, and each frame while playing it moves forward, animates a child between raised and
 * lowered heights, and plays scripted turns. OnRotatorPass sets up a turn by storing start and end
 * points for the player and camera, a target rotation and the new heading, and Update then carries
 * both along a curve as t runs from 0 to 1. OnObstaclePass advances nextObstacleID, which turn end
 * points, camera aiming and crash handling all use to index
 * SpinAceManager.ObstacleManager.activeObstacles. A first hit on an obstacle-tagged object records
 * a second-chance spot and runs Lose, while the Immortal property swaps colliders and shield
 * effects for a timed period. StartGame clears this per-run state, and PlayerSave is a plain
 * holder of saved counters and settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SpinAce;
using System;

/// <summary>
/// Registers itself as SpinAceManager.Player in Start, and the rest of the game reaches it through
/// that reference; several methods here also read SpinAceManager.Player back instead of using this.
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Its transform is spun 15 degrees about its up axis every frame while playing; the spin is
    /// per frame, not scaled by time.
    /// </summary>
    [SerializeField]
    private GameObject planeElipse;
    /// <summary>
    /// Child whose local height marks the game mode: 0 is the Normal height and -0.2 the Grounded
    /// height, and ChangeGameMode compares it with -0.1 to tell which one it is at.
    /// </summary>
    [SerializeField]
    private Transform planeChild;
    /// <summary>
    /// Effect groups: lifting plays on a change to Normal, grounding on a change to Grounded, lose
    /// on a crash, play while the state is Playing, and immortal while the shield is on.
    /// </summary>
    [SerializeField]
    private ParticleSystem[] liftingParticles;
    [SerializeField]
    private ParticleSystem[] groundingParticles;
    [SerializeField]
    private ParticleSystem[] loseParticles;
    [SerializeField]
    private ParticleSystem[] playParticles;
    [SerializeField]
    private ParticleSystem[] immortalParticles;
    /// <summary>
    /// Degrees of roll per unit of swipe value on each physics step; a swipe value of 10 rolls the
    /// player 3 degrees in that step.
    /// </summary>
    [SerializeField]
    private readonly float swipeMultiplier = 0.3f;
    /// <summary>
    /// Replaced in Start by every BoxCollider on this object and its children; all of them are
    /// disabled while Immortal is true.
    /// </summary>
    [SerializeField]
    private Collider[] colliders;
    [SerializeField]
    private MeshRenderer body;
    /// <summary>
    /// Replaces the normal colliders while immortal: it is activated and its BoxCollider enabled
    /// only for that time.
    /// </summary>
    [SerializeField]
    private GameObject immortalCollider;

    /// <summary>
    /// How far before the next obstacle, along localForward, a turn ends.
    /// </summary>
    private float finishRotPosDistance = 0.5f;
    /// <summary>
    /// Rate over time of each immortal particle system, read in Start; ImmortalEnd puts these back
    /// because BlinkShields lowers the rates. Slots for null systems stay 0.
    /// </summary>
    private float[] startEmission;
    /// <summary>
    /// Heading after the turns so far: Forward, Left or Right. rotateDirectionY holds Up or Down
    /// only during a vertical turn and is set back to Forward when the turn ends.
    /// </summary>
    private RotatorDirection rotateDirectionX = RotatorDirection.Forward;
    private RotatorDirection rotateDirectionY = RotatorDirection.Forward;

    public Animator animator;
    private Material objectMaterial;
    public Transform tr;
    public Transform planeTr;

    /// <summary>
    /// Camera offset from the player for the base heading, 0.1 up and 0.3 behind; it is rotated by
    /// hand for the other headings.
    /// </summary>
    public static Vector3 playerCamDistance = new Vector3(0f, 0.1f, -0.3f);

    Swipe swipeControls;
    public Rigidbody rigidBody;
    /// <summary>
    /// A turn follows a quadratic curve: the two legs are lerps toward and away from a control
    /// point, and lerping between them with the same t gives the point. At t = 0.5 the result is a
    /// quarter of the start, half the control point and a quarter of the finish. localForward
    /// points back against the new heading.
    /// </summary>
    Vector3 startRotPos, finishRotPos, startCamRotPos, finishCamRotPos, playerFirstLeg, playerSecondLeg, cameraFirstLeg, cameraSecondLeg, localForward;
    public Vector3 secondChancePosition;
    public Vector3 secondChanceRotation;
    Rotator rotatorComponent;
    /// <summary>
    /// t is the progress of the current turn, and lifting and grounding are the progress of the
    /// child's height change, each running from 0 to 1; rotX is the peak pitch of a vertical turn.
    /// </summary>
    float rotY = 0f, rotX = 0f, grounding = 0f, lifting = 0f, t = 0f, oldSpeedMultiplier = 0f;

    public bool lost = false;
    bool returningToNormalPos = false, isRotating = false, isLifting = false, isGrounding = false, immortal = false;
    /// <summary>
    /// Handle of the running ImmortalEnd, so that setting Immortal again can stop it before a new
    /// one starts.
    /// </summary>
    Coroutine immortalEnd = null;
    Obstacle nextObstacle;
    /// <summary>
    /// nextObstacleID indexes activeObstacles for the obstacle ahead; rotatorsPassedCount drives a
    /// theme change on every third rotator.
    /// </summary>
    int nextObstacleID = 0, rotatorsPassedCount = 0;
    Quaternion finishRot, startRot;

    /// <summary>
    /// Component lookups happen here, so FixedUpdate and Update do nothing while no Rigidbody was
    /// found; a missing body, plane or immortal particle array skips those parts.
    /// </summary>
    void Start()
    {
        SpinAceManager.Player = this;

        colliders = GetComponentsInChildren<BoxCollider>();

        swipeControls = GetComponent<Swipe>();
        rigidBody = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
        tr = gameObject.transform;

        if (planeElipse)
        {
            planeTr = planeElipse.transform;
        }

        if (body)
        {
            objectMaterial = body.material;
            // The outline takes the theme's dark primary color; OnRotatorPass sets it again
            // because a theme can change there.
            objectMaterial.SetColor("_OutlineColor", SpinAceManager.ThemeManager.Colorway.primaryColorDark);
        }

        if (immortalParticles != null && immortalParticles.Length > 0)
        {
            startEmission = new float[immortalParticles.Length];

            for (int i = 0; i < immortalParticles.Length; i++)
            {
                if (immortalParticles[i] != null)
                {
                    startEmission[i] = immortalParticles[i].emission.rateOverTime.constant;
                }
            }
        }
    }

    public bool Immortal
    {
        get
        {
            return immortal;
        }

        // Any assignment first stops a pending ImmortalEnd, so setting true again restarts the
        // full duration and setting false cancels the countdown. True turns off the normal
        // colliders, turns on immortalCollider, shows the shield UI and plays the pickup sound and
        // shield particles; false turns the shield UI and particles off.
        set
        {
            immortal = value;

            if (immortalEnd != null)
            {
                StopCoroutine(immortalEnd);
            }

            if (colliders != null && colliders.Length > 0)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = !value;
                }
            }

            if (immortalCollider)
            {
                immortalCollider.SetActive(value);
                immortalCollider.GetComponent<BoxCollider>().enabled = value;
            }

            if (value)
            {
                SpinAceManager.UIManager.ToggleShield(true);

                SpinAceManager.SoundManager.PlayPickupShield();

                if (immortalParticles != null && immortalParticles.Length > 0)
                {
                    for (int i = 0; i < immortalParticles.Length; i++)
                    {
                        if (immortalParticles[i])
                        {
                            immortalParticles[i].Play();
                        }
                    }
                }

                immortalEnd = StartCoroutine(ImmortalEnd());
            }
            else
            {
                SpinAceManager.UIManager.ToggleShield(false);

                if (immortalParticles != null && immortalParticles.Length > 0)
                {
                    for (int i = 0; i < immortalParticles.Length; i++)
                    {
                        if (immortalParticles[i])
                        {
                            immortalParticles[i].Stop();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores the starting emission rates, waits until three seconds remain, lowers the rates
    /// three times a second apart, then ends immortality. With an immortalDuration of 10, the
    /// lowerings fall at 7, 8 and 9 seconds and the shield ends at 10.
    /// </summary>
    IEnumerator ImmortalEnd()
    {
        for (int i = 0; i < immortalParticles.Length; i++)
        {
            if (immortalParticles[i] != null)
            {
                var emission = immortalParticles[i].emission;
                emission.rateOverTime = startEmission[i];
            }
        }

        yield return new WaitForSeconds(SpinAceManager.GameEngine.immortalDuration - 3f);

        BlinkShields();

        yield return new WaitForSeconds(1f);

        BlinkShields();

        yield return new WaitForSeconds(1f);

        BlinkShields();

        yield return new WaitForSeconds(1f);

        // Cleared before Immortal is set to false, so the setter does not try to stop this
        // coroutine, which is the one still running.
        immortalEnd = null;
        Immortal = false;
    }

    void BlinkShields()
    {
        if (immortalParticles != null && immortalParticles.Length > 0)
        {
            for (int i = 0; i < immortalParticles.Length; i++)
            {
                if (immortalParticles[i] != null)
                {
                    var emission = immortalParticles[i].emission;
                    // Each call lowers the constant rate by 10; from a start of 30 the three calls
                    // give 20, 10 and 0. The emission module is a handle, so writing through the
                    // local copy changes the particle system.
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(emission.rateOverTime.constant - 10f);
                }
            }
        }
    }

    /// <summary>
    /// Plays the play particles while the state is Playing and stops them in any other state.
    /// </summary>
    public void UpdateParticles()
    {
        if (SpinAceManager.GameState == GameState.Playing)
        {
            if (playParticles.Length > 0)
            {
                foreach (ParticleSystem particleSystem in playParticles)
                {
                    particleSystem.Play();
                }
            }
        }
        else
        {
            if (playParticles.Length > 0)
            {
                foreach (ParticleSystem particleSystem in playParticles)
                {
                    particleSystem.Stop();
                }
            }
        }
    }


    // Check swipe input, player is spinning because of this
    void FixedUpdate()
    {
        // Returns when swipe control is chosen but no Swipe component exists, or when there is no
        // Rigidbody. Roll is applied per physics step, both during play and while the UI countdown
        // runs, taking the value from the Swipe component or from SpinAceManager.Arrows according
        // to the SwipeControl setting.
        if ((!swipeControls && SpinAceManager.GameEngine.SwipeControl)|| !rigidBody)
        {
            return;
        }

        if ((SpinAceManager.GameState == GameState.Playing || SpinAceManager.UIManager.IsCountdownRunning()))
        {
            if (SpinAceManager.GameEngine.SwipeControl)
            {
                Rotate(swipeControls.GetSwipeValue());
            }
            else
            {
                Rotate(SpinAceManager.Arrows.GetSwipeValue());
            }
        }
    }

    /// <summary>
    /// Per-frame work runs only while Playing, behind the same guard as FixedUpdate.
    /// </summary>
    void Update()
    {
        if ((!swipeControls && SpinAceManager.GameEngine.SwipeControl) || !rigidBody)
        {
            return;
        }

        if (SpinAceManager.GameState == GameState.Playing)
        {
            // Lifting wins if both flags are set. Each step adds 0.05 times SpeedMultiplier per
            // frame, not per second, so at a multiplier of 1 the change takes about 20 frames.
            if (isLifting || isGrounding)
            {
                if (planeChild)
                {
                    if (isLifting)
                    {
                        lifting += 0.05f * SpinAceManager.GameEngine.SpeedMultiplier;
                        planeChild.localPosition = Vector3.Lerp(new Vector3(0f, -0.2f, 0f), Vector3.zero, lifting);

                        if (lifting > 1f)
                        {
                            lifting = 1f;
                            isLifting = false;
                        }
                    }
                    else
                    {
                        // Here the progress is clamped before the lerp; the lifting branch clamps
                        // after, where Lerp already limits t to 1.
                        grounding += 0.05f * SpinAceManager.GameEngine.SpeedMultiplier;

                        if (grounding > 1f)
                        {
                            grounding = 1f;
                            isGrounding = false;
                        }

                        planeChild.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0f, -0.2f, 0f), grounding);
                    }
                }
            }

            if (isRotating)
            {
                if (t < 1f)
                {
                    // Progress is time based: 0.4 per second times SpeedMultiplier, so at a
                    // multiplier of 1 a turn lasts 2.5 seconds. Clamping at 1 lets the last frame
                    // land exactly on the finish points.
                    t += 0.4f * Time.deltaTime * SpinAceManager.GameEngine.SpeedMultiplier;

                    if (t > 1f)
                    {
                        t = 1f;
                    }

                    // The control point continues the old heading. When the new heading is Forward
                    // after a horizontal turn, the player was travelling along +x or -x, so the
                    // control point lies obstacleLength further that way, picked by the rotator's
                    // side.
                    if (rotateDirectionX == RotatorDirection.Forward)
                    {
                        if (rotateDirectionY == RotatorDirection.Forward)
                        {
                            if (rotatorComponent.direction == RotatorDirection.Left)
                            {
                                playerFirstLeg = Vector3.Lerp(startRotPos, startRotPos + Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), t);
                                playerSecondLeg = Vector3.Lerp(startRotPos + Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), finishRotPos, t);

                                cameraFirstLeg = Vector3.Lerp(startCamRotPos, startCamRotPos + Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), t);
                                cameraSecondLeg = Vector3.Lerp(startCamRotPos + Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), finishCamRotPos, t);
                            }
                            else if (rotatorComponent.direction == RotatorDirection.Right)
                            {
                                playerFirstLeg = Vector3.Lerp(startRotPos, startRotPos - Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), t);
                                playerSecondLeg = Vector3.Lerp(startRotPos - Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), finishRotPos, t);

                                cameraFirstLeg = Vector3.Lerp(startCamRotPos, startCamRotPos - Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), t);
                                cameraSecondLeg = Vector3.Lerp(startCamRotPos - Vector3.right * (SpinAceManager.ObstacleManager.obstacleLength), finishCamRotPos, t);
                            }
                        }
                        else
                        {
                            // In a vertical turn the control point is half an obstacleLength
                            // ahead, because localForward points backward.
                            playerFirstLeg = Vector3.Lerp(startRotPos, startRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), t);
                            playerSecondLeg = Vector3.Lerp(startRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), finishRotPos, t);

                            cameraFirstLeg = Vector3.Lerp(startCamRotPos, startCamRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), t);
                            cameraSecondLeg = Vector3.Lerp(startCamRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), finishCamRotPos, t);
                        }
                    }
                    else
                    {
                        if (rotateDirectionY == RotatorDirection.Forward)
                        {
                            // A horizontal turn out of the Forward heading: the control point lies
                            // obstacleLength further along +z, the old direction of travel.
                            playerFirstLeg = Vector3.Lerp(startRotPos, startRotPos + Vector3.forward * (SpinAceManager.ObstacleManager.obstacleLength), t);
                            playerSecondLeg = Vector3.Lerp(startRotPos + Vector3.forward * (SpinAceManager.ObstacleManager.obstacleLength), finishRotPos, t);

                            cameraFirstLeg = Vector3.Lerp(startCamRotPos, startCamRotPos + Vector3.forward * (SpinAceManager.ObstacleManager.obstacleLength), t);
                            cameraSecondLeg = Vector3.Lerp(startCamRotPos + Vector3.forward * (SpinAceManager.ObstacleManager.obstacleLength), finishCamRotPos, t);
                        }
                        else
                        {
                            playerFirstLeg = Vector3.Lerp(startRotPos, startRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), t);
                            playerSecondLeg = Vector3.Lerp(startRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), finishRotPos, t);

                            cameraFirstLeg = Vector3.Lerp(startCamRotPos, startCamRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), t);
                            cameraSecondLeg = Vector3.Lerp(startCamRotPos - localForward * (SpinAceManager.ObstacleManager.obstacleLength / 2f), finishCamRotPos, t);
                        }
                    }

                    // The player and the camera follow their own curves with the same t, so the
                    // camera keeps pace through the turn.
                    tr.position = Vector3.Lerp(playerFirstLeg, playerSecondLeg, t);
                    SpinAceManager.MainCamera.tr.position = Vector3.Lerp(cameraFirstLeg, cameraSecondLeg, t);
                    SpinAceManager.MainCamera.DirectionalLightUpdate();
                    CalculateRotation();
                }
                else
                {
                    // Runs on the frame after t reaches 1: the camera is snapped to the finish yaw
                    // with no pitch or roll, and the player to the finish pitch and yaw while
                    // keeping its current roll from swiping.
                    SpinAceManager.MainCamera.tr.rotation = Quaternion.Euler(new Vector3(0f, finishRot.eulerAngles.y, 0f));
                    tr.rotation = Quaternion.Euler(new Vector3(finishRot.eulerAngles.x, finishRot.eulerAngles.y, transform.rotation.eulerAngles.z));

                    // Setting rotateDirectionY back to Forward ends a vertical turn; the camera
                    // gets its own movement back once the turn no longer drives it.
                    isRotating = false;
                    rotateDirectionY = RotatorDirection.Forward;
                    t = 0f;

                    SpinAceManager.MainCamera.ToggleMoving(true);
                }
            }
            else
            {
                // Forward motion, SpeedMultiplier units per second along the player's facing,
                // stops once gravity is on, which Lose switches on.
                if (!GetComponent<Rigidbody>().useGravity)
                {
                    tr.position += tr.forward * Time.deltaTime * SpinAceManager.GameEngine.SpeedMultiplier;
                }
            }

            if (planeElipse)
            {
                planeTr.Rotate(Vector3.up * 15f);
            }
        }
    }

    /// <summary>
    /// Sets the player's rotation for the current t and aims the camera. A vertical turn changes
    /// only pitch and any other turn changes only yaw; roll is kept in both.
    /// </summary>
    void CalculateRotation()
    {
        if (rotateDirectionY != RotatorDirection.Forward)
        {
            // Pitch rises from 0 to rotX as t goes from 0 to 0.85 and falls back to 0 as t goes
            // from 0.85 to 1. With rotX -45, t = 0.425 gives about -22.5 and t = 0.925 gives
            // -22.5.
            tr.rotation = Quaternion.Euler(new Vector3(t < 0.85f ? Mathf.Lerp(0f, rotX, Mathf.InverseLerp(0f, 0.849f, t)) : Mathf.Lerp(rotX, 0f, Mathf.InverseLerp(0.85f, 1f, t)), tr.rotation.eulerAngles.y, tr.rotation.eulerAngles.z));
        }
        else
        {
            // rotiraj u desno (270 mora ici nakon 359)
            if (Math.Abs(finishRot.eulerAngles.y - 270) < 0.1f)
            {
                // Lerping toward -90 instead of 270 makes a start yaw of 0 sweep through 90
                // degrees, so at t = 0.5 the yaw is -45.
                tr.rotation = Quaternion.Euler(new Vector3(tr.rotation.eulerAngles.x, Mathf.Lerp(startRot.eulerAngles.y, -90, t), tr.rotation.eulerAngles.z));
            }
            // rotiraj u lijevo (0 moze zavrsiti nakon 359)
            else if (Math.Abs(finishRot.eulerAngles.y) < 0.1f)
            {
                // lerp 270 na 360
                if (Math.Abs(startRot.eulerAngles.y - 270) < 0.1f)
                {
                    // From 270 the yaw climbs to 360, a 90 degree sweep; at t = 0.5 it is 315.
                    tr.rotation = Quaternion.Euler(new Vector3(tr.rotation.eulerAngles.x, Mathf.Lerp(startRot.eulerAngles.y, 360, t), tr.rotation.eulerAngles.z));
                }
                // lerp 359 na 0
                else
                {
                    // Any other start, such as 90, lerps down to 0; at t = 0.5 that gives 45.
                    tr.rotation = Quaternion.Euler(new Vector3(tr.rotation.eulerAngles.x, Mathf.Lerp(startRot.eulerAngles.y, 0, t), tr.rotation.eulerAngles.z));
                }
            }
            else
            {
                // Finishes other than 270 and 0, such as 90 from a start of 0, need no wrapping.
                tr.rotation = Quaternion.Euler(new Vector3(tr.rotation.eulerAngles.x, Mathf.Lerp(startRot.eulerAngles.y, finishRot.eulerAngles.y, t), tr.rotation.eulerAngles.z));
            }
        }

        // The look target slides from the player to the next obstacle as t goes from 0 to 1.
        SpinAceManager.MainCamera.transform.LookAt(Vector3.Lerp(SpinAceManager.Player.transform.position, SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID].transform.position, t));
    }

    /// <summary>
    /// Only an object with the obstacle tag counts, and only the first hit, since lost is set at
    /// once and cleared only in StartGame.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == SpinAceManager.GameEngine.obstacleTag && !lost)
        {
            lost = true;

            // Obstacle components sit on the parent of the collided object.
            collision.gameObject.transform.parent.GetComponent<Obstacle>().PlayIdle();

            // The collision was with an obstacle already counted as passed. So the point for it is
            // taken back, and a high score that this run raised with that point is taken back too.
            // nextObstacleID steps back so the retry aims at that obstacle again.
            if (!collision.gameObject.transform.parent.GetComponent<Obstacle>().active)
            {
                SpinAceManager.GameEngine.Points--;

                if (SpinAceManager.GameEngine.newHighScore && SpinAceManager.GameEngine.HighScore == SpinAceManager.GameEngine.Points + 1) SpinAceManager.GameEngine.HighScore--;

                nextObstacleID--;
            }

            // A second-chance spot is recorded only while the second chance is unused. When the
            // previous entry is an Up or Down rotator, the retry starts at that rotator and
            // ObstacleManager.returnToRotator is set; otherwise it starts obstacleLength / 2.5
            // behind the next obstacle along its forward, which is 2 units for a length of 5. With
            // nextObstacleID 0 there is no previous entry, so the second case applies.
            if (!SpinAceManager.GameEngine.secondChanceUsed)
            {
                Rotator playerRotator = null;
                if (nextObstacleID > 0)
                {
                    playerRotator = SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID - 1].GetComponent<Rotator>();
                }

                if (playerRotator && (playerRotator.direction == RotatorDirection.Up || playerRotator.direction == RotatorDirection.Down))
                {
                    secondChancePosition = SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID - 1].transform.position;
                    SpinAceManager.ObstacleManager.returnToRotator = playerRotator;
                }
                else
                {
                    secondChancePosition = SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID].transform.position - SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID].transform.forward * (SpinAceManager.ObstacleManager.obstacleLength / 2.5f);
                }

                // The retry faces the current heading. For Left the camera lands at the spot plus
                // (0.3, 0.1, 0), behind a player facing -x; for Right at the spot plus (-0.3, 0.1,
                // 0).
                switch (rotateDirectionX)
                {
                    case RotatorDirection.Forward:
                        secondChanceRotation = new Vector3(0, 0, 0);
                        SpinAceManager.MainCamera.secondChancePosition = secondChancePosition + playerCamDistance;
                        break;
                    case RotatorDirection.Left:
                        secondChanceRotation = new Vector3(0, -90f, 0);
                        SpinAceManager.MainCamera.secondChancePosition = secondChancePosition - new Vector3(playerCamDistance.z, -playerCamDistance.y, playerCamDistance.x);
                        break;
                    case RotatorDirection.Right:
                        secondChanceRotation = new Vector3(0, 90f, 0);
                        SpinAceManager.MainCamera.secondChancePosition = secondChancePosition + new Vector3(playerCamDistance.z, playerCamDistance.y, playerCamDistance.x);
                        break;
                }
            }

            // A vibration setting of 1 makes the device vibrate on a crash.
            if (SpinAceManager.PlayerSave.vibration == 1)
            {
                Handheld.Vibrate();
            }

            SpinAceManager.SoundManager.StopPlayingMusic();

            // Music stops at once; the rest of the crash sequence runs in Lose.
            StartCoroutine(Lose());
        }
    }

    /// <summary>
    /// Sets up a turn at a rotator, which Update then plays out. The end point is taken from
    /// activeObstacles[nextObstacleID], so that index has to name the obstacle the turn leads to.
    /// </summary>
    public void OnRotatorPass(GameObject rotator)
    {
        rotatorsPassedCount++;

        rotatorComponent = rotator.GetComponent<Rotator>();

        // Themes change on the 3rd, 6th, 9th rotator and so on of a run, since StartGame resets
        // the count.
        if (rotatorsPassedCount % 3 == 0)
        {
            SpinAceManager.ThemeManager.NextTheme();
        }

        // The integer Range excludes its maximum, so it gives 1 to 9 and the tunnel spins with a 2
        // in 9 chance.
        if (UnityEngine.Random.Range(1, 10) < 3)
        {
            Tunnel.SetRotating(true);
        }
        else
        {
            Tunnel.SetRotating(false);
        }

        startRot = SpinAceManager.Player.tr.rotation;
        // The curve starts at the rotator's position, not the player's, so the first frames of the
        // turn move the player onto it.
        startRotPos = rotator.transform.position;

        // Left and Right each set the new heading, its end yaw and localForward, the unit vector
        // pointing back against the new heading: a left turn faces -x, so localForward is +x.
        if (rotatorComponent.direction == RotatorDirection.Left)
        {
            localForward = Vector3.right;

            // A left rotator reached while heading right turns back onto the base heading with
            // yaw 0. Otherwise it turns left to yaw -90. The Right branch mirrors this.
            if (rotateDirectionX == RotatorDirection.Right)
            {
                rotateDirectionX = RotatorDirection.Forward;
                localForward = -Vector3.forward;
                finishRot = Quaternion.Euler(new Vector3(0, 0, 0));
            }
            else
            {
                rotateDirectionX = rotatorComponent.direction;
                finishRot = Quaternion.Euler(new Vector3(0, -90, 0));
            }
        }
        else if (rotatorComponent.direction == RotatorDirection.Right)
        {
            localForward = -Vector3.right;

            if (rotateDirectionX == RotatorDirection.Left)
            {
                rotateDirectionX = RotatorDirection.Forward;
                localForward = -Vector3.forward;
                finishRot = Quaternion.Euler(new Vector3(0, 0, 0));
            }
            else
            {
                rotateDirectionX = rotatorComponent.direction;
                finishRot = Quaternion.Euler(new Vector3(0, 90, 0));
            }
        }
        else if (rotatorComponent.direction == RotatorDirection.Up || rotatorComponent.direction == RotatorDirection.Down)
        {
            // Up and Down keep the heading and only set a pitch peak, -45 for Up and 45 for Down,
            // and a localForward pointing back along the current heading. finishRot keeps its
            // value from the last horizontal turn.
            if (rotatorComponent.direction == RotatorDirection.Up)
            {
                rotX = -45;
            }
            else
            {
                rotX = 45;
            }

            rotateDirectionY = rotatorComponent.direction;

            if (rotateDirectionX == RotatorDirection.Forward)
            {
                localForward = -Vector3.forward;
            }
            else if (rotateDirectionX == RotatorDirection.Right)
            {
                localForward = -Vector3.right;
            }
            else
            {
                localForward = Vector3.right;
            }
        }

        // The rotator also carries the game mode for the next stretch.
        SpinAceManager.Player.ChangeGameMode(rotatorComponent.nextGameMode);

        startCamRotPos = SpinAceManager.MainCamera.tr.position;
        // The end point sits half a unit before the next obstacle, on its approach side along the
        // new heading. The camera ends behind it and above it by the fixed offset.
        finishRotPos = SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID].transform.position + localForward * finishRotPosDistance;
        // Example: heading Forward, localForward is -z; with the next obstacle at (0, 0, 10) the
        // player ends at (0, 0, 9.5) and the camera at (0, 0.1, 9.2).
        finishCamRotPos = finishRotPos - localForward * playerCamDistance.z + Vector3.up * playerCamDistance.y;

        // The camera's own movement is switched off while Update drives its position through the
        // turn, and switched back on when the turn ends.
        SpinAceManager.MainCamera.ToggleMoving(false);
        SpinAceManager.SoundManager.PlayRotator();

        if (objectMaterial)
        {
            objectMaterial.SetColor("_OutlineColor", SpinAceManager.ThemeManager.Colorway.primaryColorDark);
        }

        isRotating = true;
    }

    /// <summary>
    /// Starts a height change of planeChild only if it is not already at the wanted height, judged
    /// against -0.1. Asking for the current mode plays no sound or effects and leaves
    /// SpinAceManager.GameMode as it is. Without planeChild nothing changes.
    /// </summary>
    void ChangeGameMode(GameMode nextGameMode)
    {
        if (planeChild)
        {
            if (nextGameMode == GameMode.Normal)
            {
                if (planeChild.localPosition.y < -0.1f)
                {
                    isLifting = true;
                    lifting = 0f;

                    SpinAceManager.SoundManager.PlayGameModeChange();

                    if (liftingParticles.Length > 0)
                    {
                        for (int i = 0; i < liftingParticles.Length; i++)
                        {
                            if (liftingParticles[i] != null)
                            {
                                liftingParticles[i].Play();
                            }
                        }
                    }

                    SpinAceManager.GameMode = GameMode.Normal;
                }
            }
            else if (nextGameMode == GameMode.Grounded)
            {
                if (planeChild.localPosition.y > -0.1f)
                {
                    isGrounding = true;
                    grounding = 0f;

                    SpinAceManager.SoundManager.PlayGameModeChange();

                    if (groundingParticles.Length > 0)
                    {
                        for (int i = 0; i < groundingParticles.Length; i++)
                        {
                            if (groundingParticles[i] != null)
                            {
                                groundingParticles[i].Play();
                            }
                        }
                    }

                    SpinAceManager.GameMode = GameMode.Grounded;
                }
            }
        }
    }

    /// <summary>
    /// Called for each passed obstacle. The next index is one past the passed obstacle's place in
    /// activeObstacles, so another obstacle must follow it in that list; an obstacle not in the
    /// list gives index 0.
    /// </summary>
    public void OnObstaclePass(GameObject obstacle)
    {
        nextObstacleID = SpinAceManager.ObstacleManager.activeObstacles.IndexOf(obstacle) + 1;
        nextObstacle = SpinAceManager.ObstacleManager.activeObstacles[nextObstacleID].GetComponent<Obstacle>();

        if (nextObstacle)
        {
            nextObstacle.Rotate(false);
        }

        if (Immortal)
        {
            SpinAceManager.MainCamera.Shake();
        }

        SpinAceManager.SoundManager.PlayObstacleWin();
        SpinAceManager.MainCamera.PlayObstaclePassed();
    }

    public void HideMesh()
    {
        if (body)
        {
            body.enabled = false;
        }
    }

    public void ShowMesh()
    {
        if (body)
        {
            body.enabled = true;
        }
    }

    /// <summary>
    /// Crash sequence: counts a death, stops the camera, turns on gravity so the player falls and
    /// Update's forward push stops, hides the mesh and plays effects. GameState becomes Lost only
    /// after 0.5 seconds, so Update keeps running until then, the child animation and plane spin
    /// included.
    /// </summary>
    IEnumerator Lose()
    {
        Singleton<StatisticsRepository>.Instance.DeathCount++;

        SpinAceManager.MainCamera.ToggleMoving(false);

        rigidBody.useGravity = true;

        HideMesh();

        SpinAceManager.MainCamera.Shake();

        if (loseParticles.Length > 0)
        {
            for (int i = 0; i < loseParticles.Length; i++)
            {
                if (loseParticles[i])
                {
                    loseParticles[i].Play();
                }
            }
        }

        SpinAceManager.SoundManager.PlayObstacleFail();

        yield return new WaitForSeconds(0.5f);

        SpinAceManager.GameState = GameState.Lost;
    }

    /// <summary>
    /// Transform.Rotate works in local space by default, so this rolls the player about its own
    /// forward axis.
    /// </summary>
    void Rotate(float swipeValue)
    {
        tr.Rotate(new Vector3(0, 0, swipeValue * swipeMultiplier));
    }

    /// <summary>
    /// Clears per-run state for a new run. Setting Immortal to false also cancels any pending
    /// shield countdown and hides the shield UI. ResetPosition runs last, after the turn and
    /// heading state are cleared.
    /// </summary>
    public void StartGame()
    {
        ShowMesh();

        oldSpeedMultiplier = SpinAceManager.GameEngine.SpeedMultiplier;
        Immortal = false;

        rotatorsPassedCount = 0;

        startRotPos = Vector3.zero;
        finishRotPos = Vector3.zero;
        startCamRotPos = Vector3.zero;
        finishCamRotPos = Vector3.zero;
        finishRot = Quaternion.identity;
        playerFirstLeg = playerSecondLeg = cameraFirstLeg = cameraSecondLeg = Vector3.zero;
        localForward = Vector3.zero;

        lost = false;
        t = 0f;

        isRotating = isGrounding = isLifting = false;

        if (planeChild)
        {
            planeChild.localPosition = Vector3.zero;
        }

        nextObstacleID = 0;

        rotateDirectionX = RotatorDirection.Forward;
        rotateDirectionY = RotatorDirection.Forward;

        ResetPosition();
        Tunnel.SetRotating(false);
    }

    /// <summary>
    /// Puts the player at (0, 0, -0.78) with no rotation. The body is kinematic while the transform
    /// is set and is made dynamic and woken afterwards; gravity stays off, which lets Update push
    /// the player forward.
    /// </summary>
    public void ResetPosition()
    {
        rigidBody.isKinematic = true;
        rigidBody.useGravity = false;

        tr.position = new Vector3(0f, 0f, -0.78f);
        tr.rotation = Quaternion.Euler(Vector3.zero);

        if (planeChild)
        {
            planeChild.localPosition = Vector3.zero;
        }

        rigidBody.isKinematic = false;
        rigidBody.WakeUp();
    }
}

/// <summary>
/// Plain data of saved progress, statistics and settings; in this file only vibration is read,
/// where 1 turns crash vibration on.
/// </summary>
public class PlayerSave
{
    public int highScore = 0;
    public int crystals = 0;
    public int newCount = 0;

    public int selectedAvatar = 0;

    public int xp = 0;

    public int tutorialGrounded = 0;

    public List<int> avatars = new List<int>();

    public List<int> themes = new List<int>();
    public List<int> newItems = new List<int>();

    public int selectedTheme = 1;

    public string lastDay = "";

    public int totalPoints = 0;
    public int pointsPerGame = 0;
    public int playGames = 0;
    public int reachLevel = 0;
    public int deathCount = 0;
    public int playDays = 0;
    public int totalDiamonds = 0;
    public int diamondsPerGame = 0;

    public int notificationAmount = 0;

    public int hasChosenControls = 0;
    public int swipeControl = 0;

    // sound
    public int music = 1;
    public int vibration = 1;
    public int sounds = 1;

    public float sensitivity = 1f;

    public int level = 1;

    public string lastChestOpen = "0";
}
