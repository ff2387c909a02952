namespace SpinAce
{
    /// <summary>
    /// Waiting is the start screen, Playing a run in progress, Paused the pause panel, a countdown
    /// or the second-chance offer, Lost the final lose screen.
    /// </summary>
    public enum GameState { Waiting, Playing, Paused, Lost }

    public enum GameMode { Normal, Grounded }

    public enum SkyMaterialType { ForwardTunnel, RotatingTunnel }

    public enum ColorwayAccent { PrimaryColor, PrimaryColorDark, SecondaryColor, SecondaryColorDark }
}
