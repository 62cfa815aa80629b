/// <summary>
/// Token colours, win modes and move kinds; scripts cast ints to and from them.
/// </summary>
public enum UserType { Red, Green, Yellow, Blue }

public enum WinType { Quick, Classic }

public enum MoveType { Normal, Kill, Home }
