/*
 * Abstracts hiding, showing and coloring the status bar, and hiding the navigation bar.
 */
using Xamarin.Forms;

namespace EvraVel;

public interface IStatusBarStyleManager
{
    void HideStatusBar();

    void ShowStatusBar();

    void SetStatusBarColor(Color color);

    void HideNavigationBar();
}
