/// <summary>
/// Bit flags, so elements combine with |; Void, being zero, means none set.
/// </summary>
[System.Flags]
public enum Element
{
    Void = 0,
    Earth = 1,
    Water = 2,
    Fire = 4,
    Wind = 8
}
