/// <summary>
/// The four turns come first: ObstacleManager casts Random.Range(0, 4) to this type.
/// </summary>
public enum RotatorDirection { Left, Up, Right, Down, Forward }

public enum ItemType { Avatar, Theme }
