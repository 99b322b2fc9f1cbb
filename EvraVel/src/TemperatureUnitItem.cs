/*
 * Wraps a temperature unit and shows its enum member name, such as Celsius, as display text.
 */
using System;

namespace EvraVel
{
    public class TemperatureUnitItem
    {
        public TemperatureUnitItem(TemperatureUnit unit)
        {
            Unit = unit;
        }

        public TemperatureUnit Unit { get; private set; }

        public String Text => Unit.ToString();
    }
}
