/*
 * Drives scripted game sessions and checks what the player sees and hears: music and sound as play
 * state and audio settings change, theme palettes on the UI, fog, obstacles, tunnels and sky,
 * analytics log lines, and small scene behaviours such as the frame counter, cursor sparks,
 * spotlight, camera intro, shake and ship transparency. Each test builds its own session, so steps
 * depend only on earlier steps in the same test.
 */
using System.Linq;
using SpinAce;
using UnityEngine;
using Xunit;

public class PresentationTests
{
    [Fact]
    public void MusicAndSoundsFollowTheGameStateAndTheSettings()
    {
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1)));
        var sound = SpinAceManager.SoundManager;
        // Looks up an AudioSource field on the sound manager by its field name.
        AudioSource Source(string name) => GameScene.Get<AudioSource>(sound, name);
        Assert.True(Source("menuMusicProfile").isPlaying);

        // Play must swap menu music for play music and put the new-game clip on the UI source; a
        // crash then stops play music and loads the failure clip.
        game.Do("click Play");
        Assert.True(Source("playMusicProfile").isPlaying);
        Assert.False(Source("menuMusicProfile").isPlaying);
        Assert.Equal("uiNewGame", Source("uiProfile").clip.name);
        game.CrashIntoNextObstacle();
        Assert.False(Source("playMusicProfile").isPlaying);
        Assert.Equal("obstacleFailed", Source("obstacleProfile").clip.name);

        // With music and sound both at 0, play music must stay silent and the UI source must get
        // no clip.
        game = Game.Start(1, Game.Prefs(("hasChosenControls", 1), ("music", 0), ("sound", 0)));
        game.Do("click Play");
        Assert.False(GameScene.Get<AudioSource>(SpinAceManager.SoundManager, "playMusicProfile").isPlaying);
        Assert.Null(GameScene.Get<AudioSource>(SpinAceManager.SoundManager, "uiProfile").clip);
    }

    [Fact]
    public void AThemeColoursTheUiFogObstaclesTunnelsAndSky()
    {
        // Fifty crystals cover the Colorway theme; once bought and selected, its palette must
        // reach every target checked below.
        var game = Game.Start(1, Game.Prefs(("hasChosenControls", 1), ("crystals", 50)));
        var colorway = game.scene.themeItems[1];
        game.Do("click Shop");
        game.Click(Game.ShopItem("Colorway").Child("Buy"));
        game.Click(Game.ShopItem("Colorway").GetComponent<UnityEngine.UI.Button>());
        game.Do("click Select");

        Assert.Equal(colorway.colorway.secondaryColor, game.scene.startPanel.transform.Find("Title").GetComponent<UnityEngine.UI.Text>().color);
        Assert.Equal(colorway.colorway.primaryColorDark, game.scene.startPanel.GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(colorway.colorway.primaryColor, RenderSettings.fogColor);
        Assert.Same(colorway.colorway.obstaclePrimaryColors, SpinAceManager.GameEngine.colors);
        Assert.Equal("ColorwayForwardTunnel", game.scene.tunnels[0].GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal("ColorwayRotatingTunnel", game.scene.tunnels[5].GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Same(colorway.skyMaterials.tunnelParticles, SpinAceManager.MainCamera.playingParticles);
        Assert.Equal(2, SpinAceManager.PlayerSave.selectedTheme);

        game.Do("click CloseProgress", "click CloseShop", "click Play");
        Assert.True(colorway.skyMaterials.tunnelParticles[0].isPlaying);
        // Flies until a point is scored so obstacles exist; the third active obstacle's solid part
        // must use the engine's current obstacle colour.
        game.Fly(5, () => SpinAceManager.GameEngine.Points >= 1);
        var solid = SpinAceManager.ObstacleManager.activeObstacles[2].transform.Find("Solid0").GetComponent<MeshRenderer>();
        Assert.Equal(SpinAceManager.GameEngine.currentObstacleColor, solid.material.GetColor("_Color"));
    }

    [Fact]
    public void AThemeWithoutASkyIsPassedOverWhenTheStartThemeIsPicked()
    {
        PlayerPrefs.FilePath = Game.NewPrefsFile();
        var scene = GameScene.Load(1);
        // The two sky-less entries come first and borrow a real colorway, so after one frame the
        // applied colours and particles must be those of scene.themeItems[0].
        var noSky = new Item { name = "NoSky", colorway = scene.themeItems[1].colorway, skyMaterials = null };
        scene.engine.GetComponent<ThemeManager>().themeItems = new[] { noSky, noSky, scene.themeItems[0], scene.themeItems[1] };
        scene.Frame();
        Assert.Same(scene.themeItems[0].colorway.obstaclePrimaryColors, SpinAceManager.GameEngine.colors);
        Assert.Same(scene.themeItems[0].skyMaterials.tunnelParticles, SpinAceManager.MainCamera.playingParticles);
    }

    [Fact]
    public void AnalyticsAndAttributionEventsReachTheSdkStandIns()
    {
        Session game = null;
        // Game.Console runs the session and returns the console output, which is then searched for
        // the tagged log lines.
        var log = Game.Console(() =>
        {
            game = Game.Start();
            // A fresh save shows the controls prompt, so Confirm comes before Play, and confirming
            // must log the ArrowControl design event.
            game.Do("click Confirm", "click Play");
            game.CrashIntoNextObstacle();
            game.scene.Run(0.6f);
            game.Quit();
        });

        Assert.Contains("[appsflyer] init", log);
        Assert.Contains("[gameanalytics] initialized", log);
        Assert.Contains("[gameanalytics] design ArrowControl 1", log);
        Assert.Contains("[appsflyer] af_score", log);
        Assert.Contains("[gameanalytics] resource Source Crystal 0 Currency 0", log);
        Assert.Contains("[gameanalytics] design TimeSpentInApp", log);
    }

    [Fact]
    public void SmallPartsDoTheirWork()
    {
        var game = Game.Start();
        // After two seconds the counter must read a number then " fps", with the number between 49
        // and 51.
        game.Do("wait 2");
        Assert.EndsWith(" fps", game.Text("FPS"));
        Assert.InRange(float.Parse(game.Text("FPS").Split(' ')[0]), 49f, 51f);
        Assert.Equal(Time.time, Shader.GetGlobalFloat("unityTime"));

        var cursor = Host.Objects.First(g => g.name == "CursorSparks").transform;
        // After two seconds the sparks must sit within one unit of the mouse's screen point, at
        // depth 5 from the camera.
        Input.mousePosition = new Vector3(100, 200, 0);
        game.scene.Run(2f);
        Assert.True(Vector3.Distance(Camera.main.WorldToScreenPoint(cursor.position), new Vector3(100, 200, 5)) < 1f);

        var spotlight = Host.Objects.First(g => g.name == "PlayerSpotlight").transform;
        var target = spotlight.GetComponent<CameraTarget>().m_TargetOffset;
        // A target straight ahead on z must turn the spotlight to face +z after one frame.
        target.position = new Vector3(0, 0, 4);
        game.scene.Frame();
        Assert.Equal(new Vector3(0, 0, 1), spotlight.forward);

        // Nested children are found by name; no match gives null.
        Assert.Equal("Count", game.scene.canvas.transform.FindChildByRecursive("Count").name);
        Assert.Null(game.scene.canvas.transform.FindChildByRecursive("Nothing"));
    }

    [Fact]
    public void TheCameraIntroRunsForTheLengthOfItsClipBeforeTheCameraGoesBehindTheShip()
    {
        var game = Game.Start();
        // With a 0.5 second intro clip, the camera is still turned at 0.4 seconds and its yaw must
        // be 0 by 0.6 seconds.
        SpinAceManager.MainCamera.GetComponent<Animator>().clip = new AnimationClip { length = 0.5f };
        game.Do("click Confirm", "click Play");
        game.scene.Run(0.4f);
        Assert.NotEqual(0f, SpinAceManager.MainCamera.tr.eulerAngles.y);
        game.scene.Run(0.2f);
        Assert.Equal(0f, SpinAceManager.MainCamera.tr.eulerAngles.y);
    }

    [Fact]
    public void TheCameraShakesOnAShieldedPassAndTheShipTurnsSeeThroughNearIt()
    {
        var game = Game.Start();
        game.Do("click Confirm", "click Play");
        var camera = Camera.main.transform;
        // Immortal keeps the ship flying through an obstacle; after the first point the camera
        // offset must be non-zero for a frame and back to zero 0.6 seconds later.
        Game.Player.Immortal = true;
        game.Fly(3, () => SpinAceManager.GameEngine.Points >= 1);
        game.scene.Frame();
        Assert.NotEqual(Vector3.zero, camera.localPosition);
        game.scene.Run(0.6f);
        Assert.Equal(Vector3.zero, camera.localPosition);

        var body = Game.Player.transform.FindChildByRecursive("Body").GetComponent<MeshRenderer>();
        // Putting the camera on the ship must swap the body to a JetTransparent material within
        // 0.4 seconds.
        SpinAceManager.MainCamera.tr.position = Game.Player.tr.position;
        game.scene.Run(0.4f);
        Assert.StartsWith("JetTransparent", body.sharedMaterial.name);
    }
}
