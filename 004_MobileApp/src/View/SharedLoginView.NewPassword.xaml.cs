/*
 * Builds, in code, the new-password form of the shared login view as a vertical stack: a bold
 * translated caption over each of two masked entries, then a red error label. The entries bind
 * two-way to NewPassword and NewPasswordRepetition, and the label binds one-way to
 * ValidationError. None of the bindings sets a Source, so they resolve against the BindingContext
 * the returned layout inherits from wherever it is placed.
 */
using MobileApp.Utils.Extensions;
using MobileApp.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;

namespace MobileApp.View
{
    public partial class SharedLoginView : ContentView
    {
        /// <summary>
        /// Returns the layout typed as object and creates a new StackLayout on every call, so
        /// controls are never shared between calls.
        /// </summary>
        private object LoadDataTemplate()
        {

            // Children appear top to bottom in the order listed; "LabelStyle" and
            // "GetStringResourceConverter" must be present in Resources, since both are looked up
            // by key and cast directly.
            return new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        // Captions keep to one line and truncate at the end, while the error label
                        // word-wraps and receives "Login.ChangePasswordError" as its converter
                        // parameter.
                        Text = "Login.NewPassword".Translate(),
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Style = (Style) Resources["LabelStyle"],
                        FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                        MaxLines = 1
                    },
                    new CustomEntry
                    {
                        IsPassword = true,
                        Placeholder = "Login.Field.PasswordPlaceholder".Translate(),
                        HeightRequest = 40,
                        Margin = new Thickness(0, 3, 0, 19),
                    }.Apply( x=> x.SetBinding(Entry.TextProperty, new Binding("NewPassword", BindingMode.TwoWay))),

                    new Label
                    {
                        Text = "Login.ConfirmNewPassword".Translate(),
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Style = (Style) Resources["LabelStyle"],
                        FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                        MaxLines = 1
                    },
                    new CustomEntry
                    {
                        IsPassword = true,
                        Placeholder = "Login.Field.PasswordPlaceholder".Translate(),
                        HeightRequest = 40,
                        Margin = new Thickness(0, 3, 0, 19),
                    }.Apply( x=> x.SetBinding(Entry.TextProperty, new Binding("NewPasswordRepetition", BindingMode.TwoWay))),

                    new Label
                    {
                        LineBreakMode = LineBreakMode.WordWrap,
                        Style = (Style) Resources["LabelStyle"],
                        FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                        TextColor = Color.PaleVioletRed,
                    }.Apply( x=> x.SetBinding(Label.TextProperty, new Binding("ValidationError", BindingMode.OneWay,
                        (IValueConverter) Resources["GetStringResourceConverter"],
                        "Login.ChangePasswordError")))
                }
            };
        }
    }
}
