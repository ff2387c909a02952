/*
 * Gives every script static access to the game's shared managers through one class. Most of them
 * are cached in static fields and are looked up on first read as components on the GameEngine's
 * GameObject, with an error logged if the component is missing. Setters overwrite the cache.
 * GameEngine itself is never looked up, so it must be assigned first. Until then, getters that go
 * through it log an error and then throw when they call a member on null. GameMode, GameState,
 * PlayerSave and PlayerLevel are not cached and forward straight to the GameEngine.
 */
using UnityEngine;

namespace SpinAce
{
    /// <summary>
    /// This script simplifies the goal of making games. 
    /// It contains variables that are used by the majority of game scripts; i.e. set a variable once and can be pulled from all game scripts.
    /// To access them you have to call the class (SpinAceManager) followed by '.' and then its property, for example: "SpinAceManager.GameEngine"
    /// List of all variables pulled from here: 
    /// Arrows, Camera, GameMode, GameEngine, ThemeManager, BoostManager, AvatarManager, CrystalManager, SoundManager, UIManager, MainCamera, Player, ObstacleManager, PlayerLevel, GameState.
    /// To those you'd gain access by calling: SpinAceManager._variablename_.
    /// </summary>
    public static class SpinAceManager
    {
        /// <summary>
        /// Plain storage with no lookup, so Arrows stays null until a script assigns it.
        /// </summary>
        static ArrowsManager arrows;
        public static ArrowsManager Arrows
        {
            get { return arrows; }
            set { arrows = value; }
        }

        static Camera camera;
        public static Camera Camera
        {
            get
            {
                // Camera.main is read once and cached. Unity's null check also treats a destroyed
                // camera as null, which makes the next read fetch Camera.main again.
                if(camera == null) { camera = Camera.main; }
                return camera;
            }
            set { camera = value; }
        }

        static GameEngine gameEngine;
        public static GameEngine GameEngine
        {
            get
            {
                // Only logs and never assigns, so callers still receive null.
                if(gameEngine == null)
                {
                    Debug.LogError("There is no GameEngine gameObject! Make sure to add one.");
                }
                return gameEngine;
            }
            set { gameEngine = value; }
        }
        
        static ThemeManager themeManager;
        public static ThemeManager ThemeManager
        {
            get
            {
                if(themeManager == null)
                {
                    // Reads through the GameEngine property rather than the field, so a missing
                    // engine logs its own error before the GetComponent call fails.
                    themeManager = GameEngine.GetComponent<ThemeManager>();
                    if (themeManager == null)
                    {
                        Debug.LogError("Game Engine does not have an Theme Manager component! Make sure to add one.");
                    }
                }
                return themeManager;
            }
            set { themeManager = value; }
        }

        static BoostManager boostManager;
        public static BoostManager BoostManager
        {
            get
            {
                if(boostManager == null)
                {
                    boostManager = GameEngine.GetComponent<BoostManager>();
                    if (boostManager == null)
                    {
                        Debug.LogError("Game Engine does not have an Boost Manager component! Make sure to add one.");
                    }
                }
                return boostManager;
            }
            set { boostManager = value; }
        }

        static AvatarManager avatarManager;
        public static AvatarManager AvatarManager
        {
            get 
            {
                if (avatarManager == null)
                {
                    avatarManager = GameEngine.GetComponent<AvatarManager>();
                    if(avatarManager == null)
                    {
                        Debug.LogError("Game Engine does not have an Avatar Manager component! Make sure to add one.");
                    }
                }
                return avatarManager;
            }
            set { avatarManager = value; }
        }

        static CrystalManager crystalManager;
        public static CrystalManager CrystalManager
        {
            get 
            {
                if (crystalManager == null)
                {
                    crystalManager = GameEngine.GetComponent<CrystalManager>();
                    if (crystalManager == null)
                    {
                        Debug.LogError("Game Engine does not have a Crystal Manager component! Make sure to add one.");
                    }
                }
                return crystalManager;
            }
            set { crystalManager = value; }
        }
        
        static SoundManager soundManager;
        public static SoundManager SoundManager
        {
            get
            {
                // Unlike the other lookups, this checks the gameEngine field directly. Without an
                // engine, or without the component, it returns null silently instead of logging or
                // throwing.
                if(soundManager == null && gameEngine)
                {   soundManager = gameEngine.GetComponent<SoundManager>();     }
                return soundManager;
            }
            set { soundManager = value; }
        }

        static UIManager uiManager;
        public static UIManager UIManager
        {
            get
            {
                if(uiManager == null)
                {
                    uiManager = GameEngine.GetComponent<UIManager>();
                    if(uiManager == null)
                    {
                        Debug.LogError("There is no UIManager component on GameEngine! Make sure to add one.");
                    }
                }
                return uiManager;
            }
            set { uiManager = value; }
        }

        static CameraController mainCamera;
        public static CameraController MainCamera
        {
            get
            {
                if(mainCamera == null)
                {
                    if(Camera.main == null)
                    {
                        Debug.LogError("There is no Main Camera in the game.");
                    }
                    else
                    {
                        // CameraController is taken from the main camera's parent object, not from
                        // the camera itself, so the main camera needs a parent transform.
                        mainCamera = Camera.main.gameObject.transform.parent.gameObject.GetComponent<CameraController>();
                    }
                }
                return mainCamera;            
            }
            set { mainCamera = value; }
        }

        static PlayerController playerController;
        public static PlayerController Player
        {
            get
            {
                // The lookup runs only while AvatarManager has an active avatar. Otherwise null is
                // returned with no error, and the next read tries again.
                if(playerController == null && AvatarManager.activeAvatar)
                {
                    playerController = AvatarManager.activeAvatar.GetComponent<PlayerController>();
                    if(playerController == null)
                    {
                        Debug.LogError("No Player defined.");
                    }
                }
                return playerController;

            }
            set { playerController = value; }
        }

        static ObstacleManager obstacleManager;
        public static ObstacleManager ObstacleManager
        {
            get
            {
                if(obstacleManager == null)
                {
                    obstacleManager = GameEngine.gameObject.GetComponent<ObstacleManager>();
                    if(obstacleManager == null)
                    {
                        Debug.LogError("There is no ObstacleManager component on GameEngine");
                    }
                }
                return obstacleManager;
            }
            set { obstacleManager = value; }
        }

        public static GameMode GameMode
        {
            get { return GameEngine.GameMode; }
            set { GameEngine.GameMode = value; }
        }

        public static int PlayerLevel
        {
            get { return GameEngine.PlayerSave.level; }
            set
            {
                bool shouldSavePlayerData = false;

                // This must run before the level is overwritten below, because it compares against
                // the old level. Going from 3 to 4 at Time.time 10 saves. Going from 3 to 5, or
                // from 3 to 4 within the first 5 seconds, does not.
                if (value - GameEngine.PlayerSave.level == 1 && Time.time > 5)
                {
                    shouldSavePlayerData = true;
                }                

                GameEngine.PlayerSave.level = value;

                //Things that happen when level ups.
                if (value <= ThemeManager.themeItems.Length && value > 0)
                {
                    ThemeManager.SkyMaterial = ThemeManager.themeItems[value - 1].skyMaterials;
                    ThemeManager.Colorway = ThemeManager.themeItems[value - 1].colorway;
                }
                else
                {
                    // For 0, negative or out-of-range levels, this scans from the last index down
                    // to index 1 and applies the first non-null theme. With 5 items and level 9 it
                    // checks indices 4, 3, 2 and 1. Index 0 is never checked, and with one item or
                    // fewer the theme stays unchanged.
                    for (int i = 1; i < ThemeManager.themeItems.Length; i++)
                    {
                        if (ThemeManager.themeItems[ThemeManager.themeItems.Length - i] != null)
                        {
                            ThemeManager.SkyMaterial = ThemeManager.themeItems[ThemeManager.themeItems.Length - i].skyMaterials;
                            ThemeManager.Colorway = ThemeManager.themeItems[ThemeManager.themeItems.Length - i].colorway;
                            break;
                        }
                    }
                }            

                // Saving happens after the level and theme are updated, so the saved data holds
                // the new level.
                if(shouldSavePlayerData == true)
                {
                    SavePlayerData();
                }
            }
        }

        public static GameState GameState
        {
            get { return GameEngine.GameState; }
            set { GameEngine.GameState = value; }
        }

        public static PlayerSave PlayerSave
        {
            get { return GameEngine.PlayerSave; }
            set { GameEngine.PlayerSave = value; }
        }

        public static void SavePlayerData()
        {
            GameEngine.SavePlayerData();
        }

    }
}
