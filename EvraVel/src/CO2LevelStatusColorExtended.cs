/*
 * Maps each CO2 status level to a fixed color, held in static fields built once from hex strings.
 * Any enum value other than Green, Yellow and Red maps to Transparent, and as an extension method
 * it is called as status.ToColor().
 */
using Xamarin.Forms;

namespace EvraVel
{
    public static class CO2LevelStatusColorExtended
    {
        public static Color Green = Color.FromHex("089851");
        public static Color Yellow = Color.FromHex("F29400");
        public static Color Red = Color.FromHex("CF1E2E");

        public static Color ToColor(this CO2LevelStatusColor StatusColor)
        {
            switch (StatusColor)
            {
                case CO2LevelStatusColor.Green:
                    return Green;
                case CO2LevelStatusColor.Yellow:
                    return Yellow;
                case CO2LevelStatusColor.Red:
                    return Red;
                default:
                    return Color.Transparent;
            }
        }
    }
}
