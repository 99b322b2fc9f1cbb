/*
 * Builds a control template for selectable options: a one-row grid whose first column shows one of
 * two font-glyph icons, chosen by the templated control's IsChecked, and whose second column shows
 * the control's own content. Icon color comes from page resources first, then application
 * resources, and icon size follows a UnitSize1 binding.
 */
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvraVel
{
    public partial class MainPage : ContentPage
    {
        private ControlTemplate CreateOptionTemplate()
        {
            // The factory runs once per control the template is applied to, so each control gets
            // its own grid and images.
            return new ControlTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 4),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    ColumnSpacing = 5
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Both images are left in row 0, column 0 and overlap; their visibility bindings
                // are opposite, so exactly one shows at a time.
                var uncheckedImage = this.CreateOptionImage("\uE81A");
                // InvertedBoolConverter shows this image only while IsChecked is false.
                uncheckedImage.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsChecked", converter: new InvertedBoolConverter()));
                grid.Children.Add(uncheckedImage);

                var checkedImage = this.CreateOptionImage("\uE81B");
                checkedImage.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsChecked"));
                grid.Children.Add(checkedImage);

                var presenter = new ContentPresenter { VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(presenter, 1);
                grid.Children.Add(presenter);

                return grid;
            });
        }

        private Image CreateOptionImage(string glyph)
        {
            var icon = new FontImageSource
            {
                Glyph = glyph,
                FontFamily = "DraroroFont",
                Color = (Color)this.FindResource("ActiveOption")
            };
            icon.SetBinding(FontImageSource.SizeProperty, "UnitSize1");

            return new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = icon
            };
        }

        private object FindResource(string key)
        {
            // Page resources take precedence over application resources with the same key.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
                return value;
            // The indexer throws if the key is in neither dictionary.
            return Application.Current.Resources[key];
        }
    }
}
