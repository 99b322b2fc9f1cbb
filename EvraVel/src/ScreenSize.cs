namespace EvraVel
{
    /// <summary>
    /// The page's size; two sizes are equal when both sides are.
    /// </summary>
    public record ScreenSize(double Width, double Height)
    {
        public bool Landscape => Width > Height;
    }
}
