/*
 * Gives each ColorScheme a display word, and wraps a scheme in an item whose Text is recomputed
 * from it on each read, so lists of choices can bind to Text while keeping the enum value. Enum
 * values other than Off, Dark and Light give an empty string.
 */
namespace EvraVel
{
    public static class ColorSchemeExtended
    {
        public static string ToText(this ColorScheme colorScheme)
        {
            switch (colorScheme)
            {
                case ColorScheme.Off:
                    return "Off";
                case ColorScheme.Dark:
                    return "Dark";
                case ColorScheme.Light:
                    return "Light";
            }
            return "";
        }
    }

    public class ColorSchemeItem
    {
        public ColorSchemeItem(ColorScheme scheme)
        {
            Scheme = scheme;
        }

        public string Text => Scheme.ToText();

        /// <summary>
        /// The setter is private and only the constructor assigns it, so an item's scheme stays
        /// fixed after creation.
        /// </summary>
        public ColorScheme Scheme { get; private set; }
    }
}
