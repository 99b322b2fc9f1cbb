namespace EvraVel;

/// <summary>
/// Stored values depend on the order of these members, so new members go at the end.
/// </summary>
public enum Co2LevelIndication
{
    /// <summary>
    /// User defined CO2 levels
    /// </summary>
    Custom = 0,

    /// <summary>
    /// Standard CO2 levels
    /// </summary>
    Standard,
    
    /// <summary>
    /// User defined CO2 levels (reversed)
    /// </summary>
    ReverseCustom
}
