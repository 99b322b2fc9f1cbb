namespace EvraVel;

public enum RefreshInterval
{
    /// <summary>
    /// Each value equals its interval count. Null is 0, the default.
    /// </summary>
    Null = 0,
    One = 1,
    Two = 2,
    Five = 5,
    Ten = 10,
    /// <summary>
    /// The sensor's own pace; it has no count of its own.
    /// </summary>
    Automatic = -1
}
