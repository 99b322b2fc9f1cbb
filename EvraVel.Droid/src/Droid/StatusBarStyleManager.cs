/*
 * Changes the system bars of whichever Android activity is current: tints the status bar and picks
 * dark or light icons from the color's luminosity, hides the navigation bar, and toggles
 * fullscreen to hide or show the status bar. Each method looks up the activity when called, so the
 * class keeps no state. Color and navigation-bar changes are posted to the main thread and do
 * nothing if there is no window. Above API Q they use the insets controller; older levels edit the
 * decor view's visibility bits.
 */
using Android.OS;
using Android.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;
using WindowManagerFlags = Android.Views.WindowManagerFlags;

namespace EvraVel.Droid
{
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        public StatusBarStyleManager() {
        }

        public void SetStatusBarColor(Color color)
        {
            // Below Android M the call returns without changing anything, so the bar keeps its
            // current color and icons.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M) return;

            Device.BeginInvokeOnMainThread(() =>
            {
                var window = CrossCurrentActivity.Current.Activity?.Window;

                if (window != null)
                {
                    // The translucent flag is cleared and system-bar backgrounds enabled so that
                    // the color set below is drawn.
                    window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

                    // Luminosity runs from 0 to 1: white gives 1, so dark icons are requested;
                    // black gives 0, so they are cleared. Exactly 0.5 counts as dark.
                    var isLight = color.Luminosity > 0.5;

                    window.SetStatusBarColor(color.ToAndroid());
                    // The second argument is a mask, so only the light-status-bar bit changes, and
                    // passing 0 clears it.
                    if (Build.VERSION.SdkInt > BuildVersionCodes.Q)
                        window.InsetsController?.SetSystemBarsAppearance(isLight ? (int)WindowInsetsControllerAppearance.LightStatusBars : 0, (int)WindowInsetsControllerAppearance.LightStatusBars);
                    else
                    {
                        // Starts from the existing bits so that only the light-status-bar bit is
                        // toggled.
                        var flags = (int)window.DecorView.SystemUiVisibility;

                        if (isLight)
                            flags |= (int)SystemUiFlags.LightStatusBar;
                        else
                            flags = flags & ~(int)SystemUiFlags.LightStatusBar;

                        window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
                    }
                }
            });
        }

        public void HideNavigationBar()
        {
            DoHideNavigationBar();
        }

        public static void DoHideNavigationBar()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var window = CrossCurrentActivity.Current.Activity?.Window;

                if (window != null)
                {
                    window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

                    if (Build.VERSION.SdkInt > BuildVersionCodes.Q)
                    {
                        // Dark navigation-bar buttons are always requested, whatever the status
                        // bar color.
                        window.InsetsController?.SetSystemBarsAppearance((int)WindowInsetsControllerAppearance.LightNavigationBars, (int)WindowInsetsControllerAppearance.LightNavigationBars);
                        // As ImmersiveSticky below: a swipe shows the bar briefly, then it hides again.
                        window.InsetsController?.SystemBarsBehavior = (int)WindowInsetsControllerBehavior.ShowTransientBarsBySwipe;
                        window.InsetsController?.Hide(WindowInsets.Type.NavigationBars());
                    }
                    else
                    {
                        // The new bits are ORed in and nothing is cleared, so earlier visibility
                        // settings stay.
                        var flags = (int)window.DecorView.SystemUiVisibility | (int)SystemUiFlags.HideNavigation | (int)SystemUiFlags.ImmersiveSticky;

                        window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
                    }
                }
            });
        }

        public void HideStatusBar()
        {
            var activity = CrossCurrentActivity.Current.Activity;

            // Unlike the methods above, this is not posted to the main thread.
            activity?.Window.AddFlags(WindowManagerFlags.Fullscreen);
            activity?.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
        }

        public void ShowStatusBar()
        {
            var activity = CrossCurrentActivity.Current.Activity;

            // This is the reverse of HideStatusBar: the same two flags with add and clear swapped.
            activity?.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
            activity?.Window.ClearFlags(WindowManagerFlags.Fullscreen);
        }
    }
}
