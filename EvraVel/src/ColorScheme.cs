/*
 * Lists the color scheme choices; Off is zero, so it is the default.
 */
namespace EvraVel;

public enum ColorScheme
{
    Off = 0,
    Dark,
    Light
}
