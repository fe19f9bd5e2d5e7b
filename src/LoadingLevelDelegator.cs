/// <summary>
/// Parameterless callbacks for level loading and the pause menu, plus die colours.
/// </summary>
public delegate void LoadingLevelDelegate();
public delegate void PauseMenuDelegate();
public enum DieColor
{
    Black = 0,
    White = 1
}
