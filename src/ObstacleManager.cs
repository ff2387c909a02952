/*
 * Plans and lays out an endless path of obstacles, pickups and tunnel pieces for a run.
 * CalculateObstacles appends to three parallel plan lists: the obstacle object, its game mode and
 * its heading. SpawnObstacle reads those lists at the cursor id, steps spawnPos along the heading,
 * places and activates that entry, then plans one more entry so the plan stays ahead. Every fifth
 * planned entry may become the Rotator turn piece and normally queues a straight tunnel piece, and
 * the entry after a Rotator picks a new heading and queues a matching turn piece; SpawnTunnel
 * later chains queued pieces end to end. StartGame has to run first, because it resets all shared
 * state, plans 15 entries and spawns two; the objects in the prefab arrays and in tunnels are
 * moved and toggled in place, so picking one again reuses the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SpinAce;

/// <summary>
/// Awake registers this instance with SpinAceManager. StartGame sets up all planning and placement
/// state held in the fields below.
/// </summary>
public class ObstacleManager : MonoBehaviour
{
    #region Initialize

    /// <summary>
    /// Spawned obstacles, oldest first. SpawnObstacle adds to the end and retires from the front
    /// once there are more than maxObstacleCount.
    /// </summary>
    public List<GameObject> activeObstacles;

    /// <summary>
    /// Index 0 must hold the Rotator object, which is compared by reference in several places and
    /// toggled through its Rotator component; every other entry is toggled through Obstacle. These
    /// objects are positioned directly, not instantiated.
    /// </summary>
    [SerializeField]
    private GameObject[] normalObstaclePrefabs;

    /// <summary>
    /// Picked from while gameMode is Grounded. Unlike the normal array, index 0 here is an ordinary
    /// pick.
    /// </summary>
    [SerializeField]
    private GameObject[] groundedObstaclePrefabs;

    /// <summary>
    /// Planned obstacle objects in spawn order, kept in step with gameModesAhead and
    /// directionsAhead: entry i of all three describes the obstacle placed when id is i. The lists
    /// grow by one entry per spawn and are cleared in StartGame.
    /// </summary>
    [SerializeField]
    private List<GameObject> obstaclesAhead;

    /// <summary>
    /// Mode in force for each planned entry. For a Rotator entry this is already the mode chosen
    /// for the entries after it.
    /// </summary>
    [SerializeField]
    private List<GameMode> gameModesAhead = new List<GameMode>();

    /// <summary>
    /// The pick range's upper bound is N plus the player level, clamped to the array length, and it
    /// is exclusive.
    /// </summary>
    [Header("First N objects from Normal Obstacle Prefabs array will spawn on any level")]
    [SerializeField]
    private int levelIndependentNormalObstacles = 13;
    [Header("First N objects from Grounded Obstacle Prefabs array will spawn on any level")]
    [SerializeField]
    private int levelIndependentGroundedObstacles = 13;
    [SerializeField]
    private int minObstacleCount = 4;
    /// <summary>
    /// More active obstacles than this makes SpawnObstacle retire the oldest ones before placing
    /// the next.
    /// </summary>
    [SerializeField]
    private int maxObstacleCount = 5;
    private int maxObstaclesAhead = 5;

    /// <summary>
    /// Number of tunnel pieces laid together on the first spawn of a run.
    /// </summary>
    [SerializeField]
    private int minTunnelCount = 2;
    /// <summary>
    /// RemoveLastTunnel drops the oldest active tunnels, one per second, until no more than this
    /// many remain.
    /// </summary>
    [SerializeField]
    private int maxTunnelCount = 3;

    /// <summary>
    /// Mode used for picks. It changes only when a fifth slot becomes the Rotator: to Grounded on a
    /// 3-in-5 roll once the player level is above 2, otherwise back to Normal.
    /// </summary>
    private GameMode gameMode;

    /// <summary>
    /// Horizontal heading of the previous spawn, compared with obstacleDirectionX to detect a
    /// Left/Right reversal.
    /// </summary>
    private RotatorDirection oldDirectionX = RotatorDirection.Forward;
    /// <summary>
    /// Current horizontal heading (Left, Right or Forward) and vertical heading (Up, Down or
    /// Forward) used to step spawnPos.
    /// </summary>
    private RotatorDirection obstacleDirectionX = RotatorDirection.Forward;
    private RotatorDirection obstacleDirectionY = RotatorDirection.Forward;

    /// <summary>
    /// Parking spot for obstacles put away by StartGame.
    /// </summary>
    private Vector3 defaultObstaclePos = new Vector3(-10f, -10f, -10f);
    /// <summary>
    /// Position of the most recently spawned obstacle. Each SpawnObstacle advances it before
    /// placing the next one.
    /// </summary>
    private Vector3 spawnPos = Vector3.zero;

    /// <summary>
    /// Step between obstacles along the heading. Half of it is the vertical step, the pickup offset
    /// and the player distance under which the oldest obstacle is kept.
    /// </summary>
    public float obstacleLength = 1.5f;

    [SerializeField]
    private List<RotatorDirection> directionsAhead;
    /// <summary>
    /// Heading recorded into directionsAhead for the entry being planned.
    /// </summary>
    private RotatorDirection newDirection;
    /// <summary>
    /// Last two horizontal headings chosen at turns, with [1] the newest. A pair of opposite
    /// headings marks a U-turn and is collapsed to Forward after one entry.
    /// </summary>
    private RotatorDirection[] lastRotatorDirectionX;
    /// <summary>
    /// Counts planned entries from 1 to 5. Reaching 5 makes the entry a fifth slot and resets the
    /// count to 0.
    /// </summary>
    private int obstaclesCalculated;

    /// <summary>
    /// Tunnel piece objects by index: 0 to 3 are the straight pieces cycled by lastForward, and the
    /// pairs 4/5, 6/7, 8/9 and 10/11 are queued after a turn to Left, Up, Right and Down. The two
    /// objects of a pair alternate, so back-to-back turns the same way use different objects.
    /// </summary>
    [SerializeField]
    public List<GameObject> tunnels;
    /// <summary>
    /// Laid tunnel pieces, oldest first. Each new one is placed at the previous one's endConnector.
    /// </summary>
    [SerializeField]
    private List<GameObject> activeTunnels;
    /// <summary>
    /// Queued tunnel pieces in laying order. One object can appear more than once, with one
    /// spawnRotation entry for each appearance.
    /// </summary>
    [SerializeField]
    private List<GameObject> tunnelsAhead;
    /// <summary>
    /// [1] is the straight piece queued last, stored as its tunnels index plus one (1 to 4, 0 for
    /// none yet), and [0] is the one queued before it.
    /// </summary>
    private int[] lastForward;
    /// <summary>
    /// Each of these holds the tunnels index last queued for that turn direction, 0 until the first
    /// one.
    /// </summary>
    private int lastUp;
    private int lastLeft;
    private int lastRight;
    private int lastDown;
    /// <summary>
    /// Counts spawns from id 2 on. Every fifth one lays more tunnel pieces.
    /// </summary>
    private int tunnelLoop = 0;
    #endregion

    private void Awake()
    {
        // Other code reaches this instance through SpinAceManager.ObstacleManager, which is set
        // here.
        SpinAceManager.ObstacleManager = this;
    }

    #region Start
    public Rotator returnToRotator;

    private Rotator rotatorComponent;
    private Vector3 crystalSpawnPos;
    private Vector3 boostSpawnPos;
    private int chance;
    /// <summary>
    /// Puts every active obstacle and tunnel back, clears the plan lists and counters, then plans
    /// 15 entries and spawns two so the run starts with a path ahead. SpawnObstacle indexes lists
    /// that only this fills, so it must come first.
    /// </summary>
    public void StartGame()
    {
        spawnPos = Vector3.zero;
        obstacleDirectionX = RotatorDirection.Forward;
        oldDirectionX = RotatorDirection.Forward;
        obstacleDirectionY = RotatorDirection.Forward;
        returnToRotator = null;

        foreach(GameObject o in activeObstacles)
        {
            o.transform.position = defaultObstaclePos;
            o.transform.rotation = Quaternion.Euler(Vector3.zero);
            // The Rotator object is switched off through its Rotator component, all others through
            // Obstacle.
            if(o != normalObstaclePrefabs[0])
                o.GetComponent<Obstacle>().Toggle(false);
            else
                o.GetComponent<Rotator>().Toggle(false);
        }

        activeObstacles.Clear();
        obstaclesAhead.Clear();

        foreach(GameObject t in tunnels)
        {
            // Leftover yaw entries would be consumed by the next ChangeRotation calls and turn the
            // first tunnels of the new run.
            t.GetComponent<Tunnel>().spawnRotation.Clear();
            t.transform.position = new Vector3(0f, -10f, -10f);
        }

        tunnelsAhead.Clear();
        activeTunnels.Clear();
        // A removal still waiting from the last game would drop a tunnel of this one.
        StopAllCoroutines();
        lastForward = new int[2];
        tunnelLoop = 0;
        // All zero means no straight or turn piece has been queued yet.
        lastForward[0] = lastForward[1] = lastUp = lastLeft = lastDown = lastRight = 0;

        obstaclesCalculated = 0;
        // Both start Forward, so the first turn picks any heading except Forward.
        lastRotatorDirectionX = new RotatorDirection[2]{RotatorDirection.Forward, RotatorDirection.Forward};
        
        directionsAhead.Clear();

        gameMode = GameMode.Normal;
        gameModesAhead.Clear();

        // id is the read cursor into the plan lists. The 15 entries planned before spawning give
        // SpawnObstacle an entry at id+1 to look at.
        id = 0;
        CalculateObstacles(15);
        for(int i = 0; i < 2; i++)
        {
            // The first of these spawns also lays the first minTunnelCount tunnels.
            SpawnObstacle();
        }
    }
    #endregion

    /// <summary>
    /// Appends obstaclesAheadCount entries to the three plan lists, and at least one, since the
    /// loop is do-while, queuing tunnel pieces as it goes. The fifth entry of each cycle is the
    /// special slot, the entry after a Rotator is the turn slot, and every other entry continues
    /// the current heading.
    /// </summary>
    private void CalculateObstacles(int obstaclesAheadCount = 1)
    {
        do
        {
            // Set when the fifth slot becomes the Rotator, so that it is taken from the normal
            // array even in Grounded mode.
            bool isGroundedSurpriseObstacle = false;
            obstaclesAheadCount--;
            obstaclesCalculated++;

            newDirection = RotatorDirection.Forward;
            int number;

            if(obstaclesAhead.Count > 0)
            {
                if(obstaclesCalculated == 5)
                {
                    obstaclesCalculated = 0;
                    // Worked example: the first fifth slot sees Count 4, so the last clause forces
                    // the Rotator into index 4. At index 9 the entry five back is that Rotator, so
                    // only the 3-in-5 roll decides. If it fails, index 14 is forced, because index
                    // 9 is not the Rotator. At most one fifth slot in a row skips the Rotator.
                    if(Random.Range(0, 5) < 3
                    || (obstaclesAhead.Count > 4 && obstaclesAhead[obstaclesAhead.Count - 5] != normalObstaclePrefabs[0])
                    || obstaclesAhead.Count < 5)
                    {
                        number = 0;
                        isGroundedSurpriseObstacle = true;

                        // The Rotator keeps the current heading. The turn is taken at the entry
                        // after it.
                        newDirection = lastRotatorDirectionX[1];
                        // The mode for the entries after this Rotator is chosen here and is also
                        // recorded for the Rotator entry.
                        if(SpinAceManager.PlayerSave.level > 2 && Random.Range(0, 5) < 3)
                            gameMode = GameMode.Grounded;
                        else
                            gameMode = GameMode.Normal;
                    }

                    else
                    {
                        if(gameMode == GameMode.Normal)
                        {
                            // Example: N 13 and level 4 give max 17, so picks come from 1 to 16.
                            // With 20 prefabs at level 10, 23 clamps to 20.
                            int max = levelIndependentNormalObstacles;

                            if(max + SpinAceManager.PlayerSave.level >= normalObstaclePrefabs.Length)
                            {
                                max = normalObstaclePrefabs.Length;
                            }
                            else
                            {
                                max += SpinAceManager.PlayerSave.level;
                            }
                            do
                            {
                                // Random.Range(int, int) excludes its upper bound, so this picks
                                // indices 1 to max-1. Index 0 (the Rotator) is never chosen here;
                                // max is clamped to Length, so the last normal prefab can be.
                                number = Random.Range(1, max);
                            } while (obstaclesAhead[obstaclesAhead.Count - 1] == normalObstaclePrefabs[number] // Check if previously created obstacle was the same
                                || obstaclesAhead.Count > 1 && obstaclesAhead[obstaclesAhead.Count - 2] == normalObstaclePrefabs[number]);
                        }
                        else
                        {
                            do
                            {
                                // The upper bound is exclusive. Each retry also needs at least
                                // three distinct prefabs in range, or the loop cannot end.
                                number = Random.Range(0, groundedObstaclePrefabs.Length);
                            } while (obstaclesAhead[obstaclesAhead.Count - 1] == groundedObstaclePrefabs[number] // Check if previously created obstacle was the same
                                || obstaclesAhead.Count > 1 && obstaclesAhead[obstaclesAhead.Count - 2] == groundedObstaclePrefabs[number]);
                        }
                        
                        newDirection = lastRotatorDirectionX[1];
                    }
                    
                    // Example: with no turn pieces between fifth slots, the straight pieces queue
                    // as 0, 2, 3, 2, 3 and so on. With a turn piece between each, they alternate
                    // 0, 1, 0, 1, because the branches for a non-straight last piece take
                    // whichever of 0 and 1 lastForward does not show as used last.
                    if(tunnelsAhead.Count > 0)
                    {
                        switch(lastForward[1])
                        {
                            case 0:
                            {
                                tunnelsAhead.Add(tunnels[0]);
                                lastForward[0] = lastForward[1];
                                lastForward[1] = 1;
                                break;
                            }
                            case 1: case 2:
                            {
                                if(tunnelsAhead[tunnelsAhead.Count - 1] == tunnels[0] || tunnelsAhead[tunnelsAhead.Count - 1] == tunnels[1])
                                {
                                    if(lastForward[0] == 0 || lastForward[0] == 4)
                                    {
                                        tunnelsAhead.Add(tunnels[2]);
                                        lastForward[0] = lastForward[1];
                                        lastForward[1] = 3;
                                        break;
                                    }
                                    tunnelsAhead.Add(tunnels[3]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 4;
                                }
                                else
                                {
                                    if(lastForward[1] == 1)
                                    {
                                        tunnelsAhead.Add(tunnels[1]);
                                        lastForward[0] = lastForward[1];
                                        lastForward[1] = 2;
                                    }
                                    else
                                    {
                                        tunnelsAhead.Add(tunnels[0]);
                                        lastForward[0] = lastForward[1];
                                        lastForward[1] = 1;
                                    }
                                }
                                break;
                            }
                            case 3:
                            {
                                if(tunnelsAhead[tunnelsAhead.Count - 1] == tunnels[2])
                                {
                                    tunnelsAhead.Add(tunnels[3]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 4;
                                }
                                else if(lastForward[0] == 1)
                                {
                                    tunnelsAhead.Add(tunnels[1]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 2;
                                }
                                else if(lastForward[0] == 2)
                                {
                                    tunnelsAhead.Add(tunnels[0]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 1;
                                }
                                break;
                            }
                            case 4:
                            {
                                if(tunnelsAhead[tunnelsAhead.Count - 1] == tunnels[3])
                                {
                                    tunnelsAhead.Add(tunnels[2]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 3;
                                }
                                else if(lastForward[0] == 1)
                                {
                                    tunnelsAhead.Add(tunnels[1]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 2;
                                }
                                else if(lastForward[0] == 2)
                                {
                                    tunnelsAhead.Add(tunnels[0]);
                                    lastForward[0] = lastForward[1];
                                    lastForward[1] = 1;
                                }
                                else
                                {
                                    print("Shouldnt happen! lastforward[0] = " + lastForward[0] + " lastforward[1] = " + lastForward[1]);
                                }
                                break;
                            }
                            default: 
                            {
                                print("SWITCH ERROR | SHOULDNT HAPPEN! (lastForward[0] = " + lastForward[0] + " lastForward[1] = " + lastForward[1] + ")");
                                break;
                            }
                            
                        }
                    }
                    else
                    {
                        // First straight piece of the run. lastForward[0] stays 0, which steers
                        // the next one toward piece 2.
                        tunnelsAhead.Add(tunnels[0]);
                        lastForward[1] = 1;
                    }

                    // Each queued tunnel keeps a list of yaw angles, one per time it is queued.
                    // Left is -90, Right is +90, anything else is 0. ChangeRotation takes them
                    // from the front, so the order of this list must match the order of the queue.
                    switch(lastRotatorDirectionX[1])
                    {
                        case RotatorDirection.Left:{ tunnelsAhead[tunnelsAhead.Count - 1].GetComponent<Tunnel>().spawnRotation.Add(new Vector3(0, -90, 0)); break;}
                        case RotatorDirection.Right:{ tunnelsAhead[tunnelsAhead.Count - 1].GetComponent<Tunnel>().spawnRotation.Add(new Vector3(0, 90, 0)); break;}
                        default: {tunnelsAhead[tunnelsAhead.Count - 1].GetComponent<Tunnel>().spawnRotation.Add(Vector3.zero); break;}
                    }
                }
                else
                {
                    // Turn slot: the entry right after a Rotator picks a heading different from
                    // the newest horizontal one and queues the matching turn piece.
                    if(obstaclesAhead[obstaclesAhead.Count - 1].GetComponent<Rotator>() != null)
                    {
                        do
                        {
                            // The integer range gives 0 to 3, cast to the enum. It retries while
                            // the pick equals lastRotatorDirectionX[1].
                            newDirection = (RotatorDirection) Random.Range(0, 4);
                        } while (newDirection == lastRotatorDirectionX[1]);

                        switch(newDirection)
                        {
                            case RotatorDirection.Left:
                            {
                                // Alternates between the two Left pieces. The Up, Right and Down
                                // cases below do the same with their pairs.
                                if(lastLeft == 4)
                                {
                                    tunnelsAhead.Add(tunnels[5]);
                                    lastLeft = 5;
                                }
                                else
                                {
                                    tunnelsAhead.Add(tunnels[4]);
                                    lastLeft = 4;
                                }
                                break;
                            }
                            case RotatorDirection.Up:
                            {
                                if(lastUp == 6)
                                {
                                    tunnelsAhead.Add(tunnels[7]);
                                    lastUp = 7;
                                }
                                else
                                {
                                    tunnelsAhead.Add(tunnels[6]);
                                    lastUp = 6;
                                }
                                break;
                            }
                            case RotatorDirection.Right:
                            {
                                if(lastRight == 8)
                                {
                                    tunnelsAhead.Add(tunnels[9]);
                                    lastRight = 9;
                                }
                                else
                                {
                                    tunnelsAhead.Add(tunnels[8]);
                                    lastRight = 8;
                                }
                                break;
                            }
                            case RotatorDirection.Down:
                            {
                                if(lastDown == 10)
                                {
                                    tunnelsAhead.Add(tunnels[11]);
                                    lastDown = 11;
                                }
                                else
                                {
                                    tunnelsAhead.Add(tunnels[10]);
                                    lastDown = 10;
                                }
                                break;
                            }
                        }

                        // The turn piece is yawed by the heading held before this turn, not by the
                        // new one.
                        switch(lastRotatorDirectionX[1])
                        {
                            case RotatorDirection.Left:{ tunnelsAhead[tunnelsAhead.Count - 1].GetComponent<Tunnel>().spawnRotation.Add(new Vector3(0, -90, 0)); break;}
                            case RotatorDirection.Right:{ tunnelsAhead[tunnelsAhead.Count - 1].GetComponent<Tunnel>().spawnRotation.Add(new Vector3(0, 90, 0)); break;}
                            default: {tunnelsAhead[tunnelsAhead.Count - 1].GetComponent<Tunnel>().spawnRotation.Add(Vector3.zero); break;}
                        }
                        
                        // Only horizontal turns enter the history. After Up or Down the later
                        // entries keep the previous horizontal heading.
                        if(newDirection == RotatorDirection.Left || newDirection == RotatorDirection.Right)
                        {
                            lastRotatorDirectionX[0] = lastRotatorDirectionX[1];
                            lastRotatorDirectionX[1] = newDirection;
                        }
                    }
                    else if((lastRotatorDirectionX[0] == RotatorDirection.Left && lastRotatorDirectionX[1] == RotatorDirection.Right)
                    || (lastRotatorDirectionX[0] == RotatorDirection.Right && lastRotatorDirectionX[1] == RotatorDirection.Left))
                    {
                        newDirection = RotatorDirection.Forward;
                    }
                    else
                    {
                        // Ordinary entry that keeps the newest horizontal heading.
                        newDirection = lastRotatorDirectionX[1];
                    }

                    if (gameMode == GameMode.Normal)
                    {
                        do
                        {
                            // Same range as the fifth-slot pick: from 1 up to N plus the player
                            // level, clamped to the array length, with the upper bound excluded.
                            int max = levelIndependentNormalObstacles + SpinAceManager.PlayerSave.level;

                            if(max >= normalObstaclePrefabs.Length)
                                max = normalObstaclePrefabs.Length;

                            number = Random.Range(1, max);
                        } while (obstaclesAhead[obstaclesAhead.Count - 1] == normalObstaclePrefabs[number] // Check if previously created obstacle was the same
                            || obstaclesAhead.Count > 1 && obstaclesAhead[obstaclesAhead.Count - 2] == normalObstaclePrefabs[number]);
                    }
                        
                    else
                    {
                        do
                        {
                            number = Random.Range(0, groundedObstaclePrefabs.Length);
                        } while (obstaclesAhead[obstaclesAhead.Count - 1] == groundedObstaclePrefabs[number] // Check if previously created obstacle was the same
                            || obstaclesAhead.Count > 1 && obstaclesAhead[obstaclesAhead.Count - 2] == groundedObstaclePrefabs[number]);
                    }
                }
            }
            else
            {
                // This is the very first planned obstacle. It is never the Rotator, and it keeps to
                // the obstacles that the player's level unlocks, as the later picks do.
                number = Random.Range(1, Mathf.Min(levelIndependentNormalObstacles + SpinAceManager.PlayerSave.level, normalObstaclePrefabs.Length));
            }

            if(number != 0) // If not going to spawn "Return" obstacle
            {
                // After a U-turn, one entry is written with the new heading, and then the history
                // becomes [new, Forward]. Example: [Left, Right] becomes [Right, Forward], so the
                // entries after it get Forward.
                if((lastRotatorDirectionX[0] == RotatorDirection.Right && lastRotatorDirectionX[1] == RotatorDirection.Left)
                || (lastRotatorDirectionX[0] == RotatorDirection.Left && lastRotatorDirectionX[1] == RotatorDirection.Right))
                {
                    lastRotatorDirectionX[0] = lastRotatorDirectionX[1];
                    lastRotatorDirectionX[1] = RotatorDirection.Forward;
                }
            }

            // The three lists are appended together, which keeps index i aligned across them.
            gameModesAhead.Add(gameMode);

            if(gameMode == GameMode.Normal || isGroundedSurpriseObstacle)
                obstaclesAhead.Add(normalObstaclePrefabs[number]);
            else
                obstaclesAhead.Add(groundedObstaclePrefabs[number]);
            
            directionsAhead.Add(newDirection);
        } while(obstaclesAheadCount > 0);
        
    }

    /// <summary>
    /// Read cursor into the plan lists for the obstacle that the next SpawnObstacle call places.
    /// </summary>
    int id;

    /// <summary>
    /// Places the planned entry at id. It retires old obstacles, steps spawnPos, activates and
    /// orients the object, may drop a crystal or boost, and lays tunnels. Then it plans one more
    /// entry and advances id.
    /// </summary>
    public void SpawnObstacle(int obstacleID = -1)
    {
        if(activeObstacles.Count > 0)
        {   
            // Retires from the front while above maxObstacleCount. If the oldest is within half a
            // length of the player, the whole call returns: nothing is spawned, id stays the same,
            // and the same entry is tried on the next call.
            if(activeObstacles.Count > maxObstacleCount)
            {
                while(activeObstacles.Count > maxObstacleCount)
                {
                    if(Vector3.Distance(activeObstacles[0].transform.position, SpinAceManager.Player.gameObject.transform.position) > obstacleLength * 0.5f)
                    {
                        if(activeObstacles[0] != normalObstaclePrefabs[0])
                            activeObstacles[0].GetComponent<Obstacle>().Toggle(false);
                            
                        else
                            activeObstacles[0].GetComponent<Rotator>().Toggle(false);
                            
                        activeObstacles.RemoveAt(0);
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
        
        oldDirectionX = obstacleDirectionX;

        // Left and Right set the horizontal heading and clear the vertical one. Up and Down change
        // only the vertical heading, so any sideways movement goes on. Forward clears both.
        switch(directionsAhead[id])
        {
            case RotatorDirection.Left:
            case RotatorDirection.Right:
                obstacleDirectionX = directionsAhead[id];
                obstacleDirectionY = RotatorDirection.Forward;
                break;
            case RotatorDirection.Up: case RotatorDirection.Down:
                obstacleDirectionY = directionsAhead[id];
                break;
            case RotatorDirection.Forward:
                obstacleDirectionY = obstacleDirectionX = RotatorDirection.Forward;
                break;
        }

        // A reversal is placed as a straight step, with x moved back one length here and z
        // advanced one length below. Example with length 1.5: spawnPos (-3, 0, 6) after Left then
        // Right becomes (-4.5, 0, 7.5).
        if(oldDirectionX == RotatorDirection.Left && obstacleDirectionX == RotatorDirection.Right)
        {
            obstacleDirectionX = RotatorDirection.Forward;
            spawnPos.x -= obstacleLength;
        }
        else if(oldDirectionX == RotatorDirection.Right && obstacleDirectionX == RotatorDirection.Left)
        {
            obstacleDirectionX = RotatorDirection.Forward;
            spawnPos.x += obstacleLength;
        }
                    
        else if(obstacleDirectionY == RotatorDirection.Up)
        {
            spawnPos.y += obstacleLength * 0.5f;
        }
        else if(obstacleDirectionY == RotatorDirection.Down)
        {
            spawnPos.y -= obstacleLength * 0.5f;
        }
        
        if(obstaclesAhead.Count > 0 && id > 0)
        {
            // Whether the previous entry was a Rotator decides the extra forward step below.
            rotatorComponent = obstaclesAhead[id - 1].GetComponent<Rotator>();
        }

        switch(obstacleDirectionX)
        {
            case RotatorDirection.Left:
            {
                // The first sideways step after a Rotator also advances z, so the step is
                // diagonal. Example for Left: (0, 0, 0) becomes (-1.5, 0, 1.5).
                if(rotatorComponent != null && obstacleDirectionY == RotatorDirection.Forward)
                {
                    spawnPos.z += obstacleLength;
                }
                spawnPos.x -= obstacleLength;
                break;
            }
            case RotatorDirection.Right:
            {
                if(rotatorComponent != null && obstacleDirectionY == RotatorDirection.Forward)
                {
                    spawnPos.z += obstacleLength;
                }
                spawnPos.x += obstacleLength;
                break;
            }
            case RotatorDirection.Forward:
                spawnPos.z += obstacleLength;
                break;
        }

        if(obstaclesAhead[id] == normalObstaclePrefabs[0])
            obstaclesAhead[id].GetComponent<Rotator>().Toggle(true);
        else
            obstaclesAhead[id].GetComponent<Obstacle>().Toggle(true);

        // For a Rotator, the arrow shows the next entry's heading. When the path is heading
        // sideways and the next entry is Forward, the arrow shows the turn back instead: Right
        // when coming from Left, Left when coming from Right.
        if((rotatorComponent = obstaclesAhead[id].GetComponent<Rotator>()) != null)
        {
            if(obstacleDirectionX == RotatorDirection.Left && directionsAhead[id + 1] == RotatorDirection.Forward)
            {
                rotatorComponent.direction = RotatorDirection.Right;
            }
            else if(obstacleDirectionX == RotatorDirection.Right && directionsAhead[id + 1] == RotatorDirection.Forward)
            {
                rotatorComponent.direction = RotatorDirection.Left;
            }
            else
            {
                rotatorComponent.direction = directionsAhead[id + 1];
            }
            

            // Tells the Rotator which mode the entries after it use.
            rotatorComponent.nextGameMode = gameModesAhead[id + 1];
            rotatorComponent.RotateArrow();
        }
        else
        {
            // Chance 0 or 1 (2 in 10) places a crystal, 9 (1 in 10) places a boost, and any other
            // value places nothing.
            chance = Random.Range(0, 10);
            if(chance < 2)
            {
                if(obstacleDirectionX == RotatorDirection.Left || obstacleDirectionX == RotatorDirection.Right)
                {
                    // The pickup sits half a length along the travel direction. In the normal
                    // stage it gets a small random jitter. In the grounded stage it is offset 0.22
                    // to one side, up or down instead.
                    if(gameModesAhead[id] == GameMode.Normal)
                        crystalSpawnPos = new Vector3((obstacleDirectionX == RotatorDirection.Left ? -obstacleLength * 0.5f + spawnPos.x : obstacleLength * 0.5f + spawnPos.x), Random.Range(-0.1f, 0.1f) + spawnPos.y, Random.Range(-0.1f, 0.1f) + spawnPos.z);
                    else
                    {
                        crystalSpawnPos = new Vector3((obstacleDirectionX == RotatorDirection.Left ? -obstacleLength * 0.5f + spawnPos.x : obstacleLength * 0.5f + spawnPos.x), spawnPos.y, spawnPos.z);

                        // The integer range excludes its upper bound, so 1..5 reaches all four cases.
                        switch(Random.Range(1, 5))
                        {
                            // The z sign flips with the heading, so each case lands on the same
                            // side relative to the direction of travel.
                            case 1:{crystalSpawnPos += obstacleDirectionX == RotatorDirection.Left ? Vector3.forward * 0.22f : Vector3.forward * -0.22f; break;}
                            case 2:{crystalSpawnPos += obstacleDirectionX == RotatorDirection.Left ? Vector3.forward * -0.22f : Vector3.forward * 0.22f; break;}
                            case 3:{crystalSpawnPos += Vector3.up * 0.22f; break;}
                            case 4:{crystalSpawnPos += Vector3.up * -0.22f; break;}
                        }
                    }        
                }
                else
                {
                    // When heading forward, the pickup is half a length ahead in z. In grounded
                    // mode it is offset 0.22 left, right, up or down.
                    if(gameModesAhead[id] == GameMode.Normal)
                        crystalSpawnPos = new Vector3(spawnPos.x + Random.Range(-0.1f, 0.1f), spawnPos.y + Random.Range(-0.1f, 0.1f), spawnPos.z + obstacleLength * 0.5f);
                    else
                    {
                        crystalSpawnPos = new Vector3(spawnPos.x, spawnPos.y, spawnPos.z + obstacleLength * 0.5f);
                        switch(Random.Range(1, 5))
                        {
                            case 1:{crystalSpawnPos += Vector3.left * 0.22f; break;}
                            case 2:{crystalSpawnPos += Vector3.left * -0.22f; break;}
                            case 3:{crystalSpawnPos += Vector3.up * 0.22f; break;}
                            case 4:{crystalSpawnPos += Vector3.up * -0.22f; break;}
                        }
                    }
                }
                SpinAceManager.CrystalManager.SpawnCrystal(crystalSpawnPos);
            }
            else if(chance == 9)
            {
                // The boost is placed by the same rules as the crystal above.
                if(obstacleDirectionX == RotatorDirection.Left || obstacleDirectionX == RotatorDirection.Right)
                {
                    if(gameModesAhead[id] == GameMode.Normal)
                        boostSpawnPos = new Vector3((obstacleDirectionX == RotatorDirection.Left ? -obstacleLength * 0.5f + spawnPos.x : obstacleLength * 0.5f + spawnPos.x), Random.Range(-0.1f, 0.1f) + spawnPos.y, Random.Range(-0.1f, 0.1f) + spawnPos.z);
                    else
                    {
                        boostSpawnPos = new Vector3((obstacleDirectionX == RotatorDirection.Left ? -obstacleLength * 0.5f + spawnPos.x : obstacleLength * 0.5f + spawnPos.x), spawnPos.y, spawnPos.z);

                        switch(Random.Range(1, 5))
                        {
                            case 1:{boostSpawnPos += obstacleDirectionX == RotatorDirection.Left ? Vector3.forward * 0.22f : Vector3.forward * -0.22f; break;}
                            case 2:{boostSpawnPos += obstacleDirectionX == RotatorDirection.Left ? Vector3.forward * -0.22f : Vector3.forward * 0.22f; break;}
                            case 3:{boostSpawnPos += Vector3.up * 0.22f; break;}
                            case 4:{boostSpawnPos += Vector3.up * -0.22f; break;}
                        }
                    }        
                }
                else
                {
                    if(gameModesAhead[id] == GameMode.Normal)
                        boostSpawnPos = new Vector3(spawnPos.x + Random.Range(-0.1f, 0.1f), spawnPos.y + Random.Range(-0.1f, 0.1f), spawnPos.z + obstacleLength * 0.5f);
                    else
                    {
                        boostSpawnPos = new Vector3(spawnPos.x, spawnPos.y, spawnPos.z + obstacleLength * 0.5f);
                        switch(Random.Range(1, 5))
                        {
                            case 1:{boostSpawnPos += Vector3.left * 0.22f; break;}
                            case 2:{boostSpawnPos += Vector3.left * -0.22f; break;}
                            case 3:{boostSpawnPos += Vector3.up * 0.22f; break;}
                            case 4:{boostSpawnPos += Vector3.up * -0.22f; break;}
                        }
                    }
                }
                SpinAceManager.BoostManager.SpawnBoost(boostSpawnPos);
            }
            
        }

        // The yaw follows the horizontal heading. Non-Rotator obstacles also get a random
        // whole-degree roll about the z axis, from 0 to 359.
        switch(obstacleDirectionX)
        {
            case RotatorDirection.Left:{obstaclesAhead[id].transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0) + (obstaclesAhead[id] == normalObstaclePrefabs[0]  ? Vector3.zero : Vector3.forward * Random.Range(0, 360))); break;}
            case RotatorDirection.Right:{obstaclesAhead[id].transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0) + (obstaclesAhead[id] == normalObstaclePrefabs[0] ? Vector3.zero : Vector3.forward * Random.Range(0, 360))); break;}
            case RotatorDirection.Forward:{obstaclesAhead[id].transform.rotation = Quaternion.Euler(Vector3.zero + (obstaclesAhead[id] == normalObstaclePrefabs[0] ? Vector3.zero : Vector3.forward * Random.Range(0, 360))); break;}
        }

        // spawnPos is already final here, and the first tunnel of a run is placed at it.
        SpawnTunnel();
        obstaclesAhead[id].transform.position = spawnPos;
        activeObstacles.Add(obstaclesAhead[id]);

        // One entry is planned for each one spawned, so the plan stays 15 entries ahead of id,
        // matching StartGame.
        CalculateObstacles();

        id++;
    }    

    /// <summary>
    /// Lays queued tunnel pieces. On the first spawn of a run it lays minTunnelCount pieces. After
    /// that, every fifth counted spawn lays one or two more and schedules trimming.
    /// </summary>
    private void SpawnTunnel()
    {
        if(tunnelsAhead.Count > 0)
        {
            if(id == 0 && activeTunnels.Count == 0)
            {
                for(int i = 0; i < minTunnelCount; i++)
                {
                    activeTunnels.Add(tunnelsAhead[0]);
                    activeTunnels[i].GetComponent<Tunnel>().ChangeRotation();
                    // The first piece starts at the obstacle's position. Each later piece starts
                    // at the previous piece's endConnector.
                    if(i == 0)
                    {
                        activeTunnels[i].transform.position = spawnPos;
                    }
                    else
                    {
                        activeTunnels[i].transform.position = activeTunnels[i-1].GetComponent<Tunnel>().endConnector.position;
                    }
                    tunnelsAhead.RemoveAt(0);
                }
            }
            else
            {
                // The spawn with id 1 lays nothing. Counting starts at id 2, so tunnelLoop reaches
                // 5 at ids 6, 11, 16 and so on.
                if(id > 1)
                {
                    tunnelLoop++;
                }
                else
                {
                    return;
                }

                if(tunnelLoop == 5)
                {
                    tunnelLoop = 0;
                    // At least two pieces must be queued, since up to two are taken below.
                    if(tunnelsAhead.Count > 1)
                    {
                        activeTunnels.Add(tunnelsAhead[0]);
                        tunnelsAhead.RemoveAt(0);
                        activeTunnels[activeTunnels.Count - 1].GetComponent<Tunnel>().ChangeRotation();
                        activeTunnels[activeTunnels.Count - 1].transform.position = activeTunnels[activeTunnels.Count - 2].GetComponent<Tunnel>().endConnector.position;

                        // A second piece is laid only when neither of the two oldest active pieces
                        // is straight piece 2 or 3.
                        if((activeTunnels[0] != tunnels[2] && activeTunnels[0] != tunnels[3] && activeTunnels[1] != tunnels[2] && activeTunnels[1] != tunnels[3]))
                        {
                            activeTunnels.Add(tunnelsAhead[0]);
                            tunnelsAhead.RemoveAt(0);
                            activeTunnels[activeTunnels.Count - 1].GetComponent<Tunnel>().ChangeRotation();
                            activeTunnels[activeTunnels.Count - 1].transform.position = activeTunnels[activeTunnels.Count - 2].GetComponent<Tunnel>().endConnector.position;
                        }
                        // The oldest pieces are dropped later, in a coroutine, not at once.
                        StartCoroutine(RemoveLastTunnel());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the oldest active tunnels, one per second, until at most maxTunnelCount remain. This
    /// only drops them from the list and does not move or hide the objects.
    /// </summary>
    IEnumerator RemoveLastTunnel()
    {
        if(activeTunnels.Count > maxTunnelCount)
        {                
            while(activeTunnels.Count > maxTunnelCount)
            {
                yield return new WaitForSeconds(1);
                activeTunnels.RemoveAt(0);
            }
        }
    }
}
