/*
 * Lists the pressure units on offer; hPa comes first, so it is zero and the default.
 */
namespace EvraVel;

public enum PressureUnit
{
    hPa,
    mmHg,
    inHg,
    atm,
    psi
}
