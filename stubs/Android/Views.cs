// Stand-in for Mono.Android (no Android workload here): Android.Views and Android.Graphics, only
// the members this app calls: the window's flags, bar colour and system UI state.
using System;

namespace Android.Views
{
    public class Window
    {
        private readonly WindowInsetsController insetsController = new WindowInsetsController();

        public WindowManagerFlags Flags { get; private set; }
        public Android.Graphics.Color StatusBarColor { get; private set; }
        /// <summary>
        /// Holds only the system UI value here; on Android it is the root of the window's view
        /// tree.
        /// </summary>
        public View DecorView { get; } = new View();

        /// <summary>
        /// There from Android 11 (API 30) on.
        /// </summary>
        public WindowInsetsController InsetsController => SimulatedPhone.SdkInt >= Android.OS.BuildVersionCodes.R ? insetsController : null;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
    }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class WindowInsetsController
    {
        public int SystemBarsAppearance { get; private set; }

        public void SetSystemBarsAppearance(int appearance, int mask) => SystemBarsAppearance = (SystemBarsAppearance & ~mask) | (appearance & mask);

        public int SystemBarsBehavior { get; set; }

        /// <summary>
        /// The bar types hidden, as WindowInsets.Type gives them.
        /// </summary>
        public int HiddenTypes { get; private set; }

        /// <summary>
        /// Only records the types, and no member here shows them again; on Android, Show brings
        /// hidden bars back.
        /// </summary>
        public void Hide(int types) => HiddenTypes |= types;
    }

    public class WindowInsets
    {
        public static class Type
        {
            public static int NavigationBars() => 0x2;
        }
    }

    public enum WindowInsetsControllerBehavior
    {
        ShowTransientBarsBySwipe = 2
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800,
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        ImmersiveSticky = 0x1000,
        LightStatusBar = 0x2000
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    [Flags]
    public enum WindowInsetsControllerAppearance
    {
        LightStatusBars = 0x8,
        LightNavigationBars = 0x10
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte A, byte R, byte G, byte B)
    {
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}
