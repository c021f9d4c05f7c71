/*
 * Builds, in code, the visual template for one organisation unit group list entry: a bordered
 * frame with an SVG icon on the left and, to its right, the group name, a one-pixel separator and
 * the unit path, bound to the item's GroupName and OrganisationUnitPath. Colours and text styles
 * are resolved by FindTemplateResource, first from the control's own resources and then from the
 * application's, and fonts are picked per platform by GetPlatformFont. The frame's background
 * switches to a highlight colour while the bound item's Tag equals "Selected".
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganisationUnitSelectionControl : ContentView, IDisposable
    {
        /// <summary>
        /// Builds a fresh view tree on each call, so every list item gets its own controls, while
        /// all the bindings resolve against that item's BindingContext.
        /// </summary>
        private Xamarin.Forms.View LoadOrganisationUnitGroupTemplate()
        {
            // Binds to Tag on the frame's BindingContext, the list item, and not to a property of
            // the frame, so the highlight follows the data.
            var selectedTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("Tag", BindingMode.OneWay),
                Value = "Selected"
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = FindTemplateResource("TertiaryPanelBackgroundColor")
            });

            // The style's plain setter makes the background white, and the trigger overrides it
            // only while Tag equals "Selected"; when Tag changes to anything else the white
            // background comes back.
            var frameStyle = new Style(typeof(Frame));
            frameStyle.Triggers.Add(selectedTrigger);
            frameStyle.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.White
            });

            var frame = new Frame
            {
                BorderColor = (Color)FindTemplateResource("PrimaryColor"),
                Margin = new Thickness(10, 5),
                HasShadow = false,
                CornerRadius = 0f,
                Visual = VisualMarker.Material,
                Padding = new Thickness(0),
                Style = frameStyle
            };

            var contentGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(5)
            };
            // The Auto column holds the icon and the Star column takes the rest of the width for
            // the texts; the four Auto rows let the icon span the full height of the text stack.
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var iconGrid = new Grid
            {
                Margin = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(iconGrid, 0);
            // Spanning all four rows keeps the 66-unit icon vertically centred against the whole
            // text block.
            Grid.SetRowSpan(iconGrid, 4);
            Grid.SetColumn(iconGrid, 0);
            iconGrid.Children.Add(new SvgCachedImage
            {
                HeightRequest = 66,
                WidthRequest = 66,
                VerticalOptions = LayoutOptions.Center,
                Source = "resource://MobileApp.Resources.Images.Svg.ImageOrganisationUnitGroup.svg"
            });
            contentGrid.Children.Add(iconGrid);

            var groupNameLabel = new Label();
            Grid.SetRow(groupNameLabel, 0);
            Grid.SetColumn(groupNameLabel, 1);
            groupNameLabel.SetBinding(Label.TextProperty, new Binding("GroupName", BindingMode.OneWay));
            groupNameLabel.Style = (Style)FindTemplateResource("ListItemNameStyle");
            groupNameLabel.Margin = new Thickness(0, 3, 0, 0);
            groupNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // The second argument uses the Android file#family form because Android loads the font
            // from its bundled file, while iOS needs only the family name.
            groupNameLabel.FontFamily = GetPlatformFont("ChronicaPro-Bold", "ChronicaPro-Bold.otf#ChronicaPro-Bold");
            contentGrid.Children.Add(groupNameLabel);

            var separator = new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetColumn(separator, 1);
            Grid.SetRow(separator, 1);
            contentGrid.Children.Add(separator);

            var pathGrid = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(0, 5, 0, 0)
            };
            Grid.SetRow(pathGrid, 2);
            Grid.SetColumn(pathGrid, 1);
            pathGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            pathGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The zero-width space takes up no width but, at size 14, gives the Auto column one
            // line of height to match the path label.
            var spacerLabel = new Label
            {
                Text = "\u200B",
                FontSize = 14
            };
            Grid.SetColumn(spacerLabel, 0);
            pathGrid.Children.Add(spacerLabel);

            var pathLabel = new Label();
            Grid.SetColumn(pathLabel, 1);
            pathLabel.SetBinding(Label.TextProperty, new Binding("OrganisationUnitPath", BindingMode.OneWay));
            pathLabel.Style = (Style)FindTemplateResource("ListItemSecondTextStyle");
            pathLabel.FontSize = 14;
            // Middle truncation keeps the start and the end of a long path visible and cuts out
            // its middle.
            pathLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
            pathLabel.FontFamily = GetPlatformFont("ChronicaPro-Regular", "ChronicaPro-Regular.otf#ChronicaPro-Regular");
            pathGrid.Children.Add(pathLabel);

            contentGrid.Children.Add(pathGrid);

            frame.Content = contentGrid;
            return frame;
        }

        /// <summary>
        /// Looks up the control's own resources first so they take precedence over application-wide
        /// ones; returns null when the key is in neither dictionary or no application exists.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// The OnPlatform value is turned into a string by its implicit conversion, which picks the
        /// entry for the running platform; on any other platform no entry matches and the default,
        /// null, is returned.
        /// </summary>
        private static string GetPlatformFont(string iosFont, string androidFont)
        {
            var font = new OnPlatform<string>();
            font.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = iosFont });
            font.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = androidFont });
            return font;
        }
    }
}
