/*
 * Names the colors a CO2 level status can take; NoColor is zero, the default.
 */
namespace EvraVel;

public enum CO2LevelStatusColor
{
    NoColor = 0,
    Green,
    Yellow,
    Red
}
