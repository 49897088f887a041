/// <summary>
/// Three compile-time switches; being const, their values are fixed at build.
/// </summary>
public class CONST
{
    public const bool FUNCTION_GPGS = true;
    public const bool FUNCTION_IAB = false;
    public const bool FUNCTION_NO_TRIAL = false;
}
