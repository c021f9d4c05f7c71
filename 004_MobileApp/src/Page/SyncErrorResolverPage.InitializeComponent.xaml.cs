/*
 * Builds the sync error resolver screen in code and binds it to the view model from
 * ViewModelLocator. A loading view and a content view share the root grid and swap on IsLoading
 * and its negation. Inside the content, an error view and a no-error view swap on HasSyncError in
 * the same way. The error view shows the current error's container name and position, the list of
 * its errors, two resolution choices, and previous, next and apply buttons. The helpers below read
 * styles, colors and converters by key through GetStaticResource and bind every command once, by
 * path.
 */
using System.Collections.Generic;
using MobileApp.Utils.Design;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppUtils;
using MobileApp.ViewModel;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using MobileApp.Controls;
using MobileApp.Utils.Converter;
using MobileApp.Utils.Extensions;

namespace MobileApp.Page
{
    public partial class SyncErrorResolverPage : ContentPage
    {
        /// <summary>
        /// Embedded SVG resource paths for SvgCachedImage; the choice-row triggers swap in the
        /// selected and unselected pair, and the other two are set directly.
        /// </summary>
        private const string SelectedImage = "resource://MobileApp.Resources.Images.Svg.ImageSelected.DarkBlue.svg";
        private const string UnselectedImage = "resource://MobileApp.Resources.Images.Svg.ImageUnselected.DarkBlue.svg";
        private const string ThumbUpImage = "resource://MobileApp.Resources.Images.Svg.ImageThumbUp.DarkBlue.svg";
        private const string ArrowLeftImage = "resource://MobileApp.Resources.Images.Svg.ImageArrowLeft.svg";

        public SyncErrorResolverPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole page in code. The converters and the item template go into Resources
        /// first because the later lookups and the bindings read them by key.
        /// </summary>
        private void InitializeComponent()
        {
            BindingContext = ViewModelLocator.SyncErrorResolverPageViewModel;
            NavigationPage.SetHasNavigationBar(this, false);

            Resources.Add("BoolNegationConverter", new BoolNegationConverter());
            Resources.Add("GetErrorTitleConverter", new GetSingleSyncErrorTitleConverter());
            Resources.Add("GetErrorResolverSuggestionConverter", new GetSingleSyncErrorSuggestionConverter());
            Resources.Add("StringEmptyToDefaultConverter", new StringEmptyToDefaultConverter());
            Resources.Add("ErrorItemTemplate", CreateSyncErrorTemplate());

            var boolNegationConverter = (IValueConverter)GetStaticResource("BoolNegationConverter");

            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = (Color)GetStaticResource("PrimaryPanelBackgroundColor")
            };

            // Loading state
            var loadingGrid = new Grid();
            loadingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", BindingMode.OneWay));

            var loadingStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            loadingStack.Children.Add(CreateCenteredLabel("SyncErrorResolver.LoadingData"));

            var loadingIndicator = new ActivityIndicator
            {
                Color = (Color)GetStaticResource("StandardTextColor"),
                HorizontalOptions = LayoutOptions.Center
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading", BindingMode.OneWay));
            loadingStack.Children.Add(loadingIndicator);

            loadingStack.Children.Add(CreateCenteredLabel("SyncErrorResolver.PleaseWait"));

            loadingGrid.Children.Add(loadingStack);
            rootGrid.Children.Add(loadingGrid);

            // Content
            var contentGrid = new Grid();
            contentGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", BindingMode.OneWay, boolNegationConverter));
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var errorGrid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(errorGrid, 0);
            errorGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasSyncError", BindingMode.OneWay));
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Error details
            var detailsGrid = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("PrimaryPanelBackgroundColor"),
                Padding = new Thickness(20, 30)
            };
            Grid.SetRow(detailsGrid, 0);

            var detailsStack = new StackLayout { Orientation = StackOrientation.Vertical };

            var headerGrid = new Grid { ColumnSpacing = 0 };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var containerNameLabel = new Label
            {
                Style = (Style)GetStaticResource("HeaderTextStyle"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = PlatformFont("ChronicaPro-Bold.otf#ChronicaPro-Bold", "ChronicaPro-Bold")
            };
            Grid.SetColumn(containerNameLabel, 0);
            containerNameLabel.SetBinding(Label.TextProperty, new Binding(
                "CurrentSyncError.ContainerName",
                BindingMode.OneWay,
                (IValueConverter)GetStaticResource("StringEmptyToDefaultConverter"),
                Translate("SyncErrorResolver.UnknownName")));
            headerGrid.Children.Add(containerNameLabel);

            var positionLabel = new Label
            {
                Style = (Style)GetStaticResource("ExplanationTextStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = PlatformFont("ChronicaPro-Book.otf#ChronicaPro-Book", "ChronicaPro-Book")
            };
            Grid.SetColumn(positionLabel, 1);
            positionLabel.SetBinding(Label.TextProperty, new Binding("CurrentErrorPositionText", BindingMode.OneWay));
            headerGrid.Children.Add(positionLabel);

            detailsStack.Children.Add(headerGrid);

            var errorsStack = new ItemsStack
            {
                ItemTemplate = (DataTemplate)GetStaticResource("ErrorItemTemplate")
            };
            errorsStack.SetValue(ItemsStack.ItemSpacingProperty, 15d);
            errorsStack.SetBinding(ItemsStack.ItemsProperty, new Binding("CurrentSyncError.SyncErrors"));

            detailsStack.Children.Add(new ScrollView { Content = errorsStack });
            detailsGrid.Children.Add(detailsStack);
            errorGrid.Children.Add(detailsGrid);

            errorGrid.Children.Add(CreateSeparator(1));

            // Resolution choices
            var choiceGrid = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("SecondaryPanelBackgroundColor"),
                Padding = new Thickness(20, 15),
                RowSpacing = 8
            };
            Grid.SetRow(choiceGrid, 2);
            choiceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            choiceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            choiceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            choiceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            AddChoice(choiceGrid, 0, "TryAgain", "ForceSyncFromServer", "SetCurrentErrorTryAgainCommand", "SyncErrorResolver.TryAgain");
            AddChoice(choiceGrid, 1, "ForceSyncFromServer", "TryAgain", "SetCurrentErrorUseServerDataCommand", "SyncErrorResolver.UseServer");

            errorGrid.Children.Add(choiceGrid);

            errorGrid.Children.Add(CreateSeparator(3));

            // Buttons
            var buttonGrid = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = (Color)GetStaticResource("PrimaryPanelBackgroundColor")
            };
            Grid.SetRow(buttonGrid, 4);
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var previousButton = CreateButton("SyncErrorResolver.Previous", "PreviousSyncErrorCommand", new Thickness(20, 10, 0, 0));
            Grid.SetColumn(previousButton, 0);
            Grid.SetRow(previousButton, 0);
            previousButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMoreThanOneSyncError", BindingMode.OneWay));
            buttonGrid.Children.Add(previousButton);

            var nextButton = CreateButton("SyncErrorResolver.Next", "NextSyncErrorCommand", new Thickness(0, 10, 20, 0));
            Grid.SetColumn(nextButton, 1);
            Grid.SetRow(nextButton, 0);
            nextButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMoreThanOneSyncError", BindingMode.OneWay));
            buttonGrid.Children.Add(nextButton);

            var applyButton = CreateButton("SyncErrorResolver.ApplyButton", "ApplyCommand", new Thickness(20, 10, 20, 0));
            Grid.SetColumn(applyButton, 0);
            Grid.SetRow(applyButton, 1);
            Grid.SetColumnSpan(applyButton, 2);
            applyButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsApplying", BindingMode.OneWay, boolNegationConverter));
            buttonGrid.Children.Add(applyButton);

            var applyingStack = new StackLayout
            {
                BackgroundColor = (Color)GetStaticResource("ButtonColor"),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(20, 10, 20, 0),
                HeightRequest = 40
            };
            Grid.SetColumn(applyingStack, 0);
            Grid.SetRow(applyingStack, 1);
            Grid.SetColumnSpan(applyingStack, 2);
            applyingStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsApplying", BindingMode.OneWay));

            var applyingIndicator = new ActivityIndicator
            {
                Color = (Color)GetStaticResource("StandardTextColor"),
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 2)
            };
            applyingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsApplying", BindingMode.OneWay));
            applyingStack.Children.Add(applyingIndicator);

            buttonGrid.Children.Add(applyingStack);
            errorGrid.Children.Add(buttonGrid);

            contentGrid.Children.Add(errorGrid);

            // No error state
            var noErrorGrid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(noErrorGrid, 0);
            noErrorGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasSyncError", BindingMode.OneWay, boolNegationConverter));

            var noErrorStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 20
            };

            noErrorStack.Children.Add(new Label
            {
                Text = Translate("SyncErrorResolver.NoError.Title"),
                Style = (Style)GetStaticResource("HeaderTextStyle"),
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = PlatformFont("ChronicaPro-Bold.otf#ChronicaPro-Bold", "ChronicaPro-Bold")
            });

            noErrorStack.Children.Add(new SvgCachedImage
            {
                Source = ThumbUpImage,
                HeightRequest = 128,
                HorizontalOptions = LayoutOptions.Center
            });

            noErrorStack.Children.Add(new Label
            {
                Text = Translate("SyncErrorResolver.NoError.Message"),
                Style = (Style)GetStaticResource("ExplanationTextStyle"),
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = PlatformFont("ChronicaPro-Regular.otf#ChronicaPro-Regular", "ChronicaPro-Regular")
            });

            noErrorGrid.Children.Add(noErrorStack);
            contentGrid.Children.Add(noErrorGrid);

            // Back
            var backImage = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 48,
                WidthRequest = 48,
                Margin = new Thickness(12, 0, 0, 12),
                Source = ArrowLeftImage
            };
            Grid.SetRow(backImage, 1);
            Grid.SetColumn(backImage, 0);
            AddTapCommand(backImage, "BackCommand");
            contentGrid.Children.Add(backImage);

            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Each error item gets a fresh title and suggestion pair from this factory. The body runs
        /// when the ItemsStack creates an item, so the two converters it looks up must already be
        /// in Resources; InitializeComponent adds them before this template.
        /// </summary>
        private DataTemplate CreateSyncErrorTemplate()
        {
            return new DataTemplate(() =>
            {
                // Spacing 3 keeps a title close to its suggestion, while the stack's ItemSpacing
                // of 15 separates one error from the next.
                var layout = new StackLayout { Spacing = 3 };

                var titleLabel = new Label
                {
                    Style = (Style)GetStaticResource("ExplanationTextStyle")
                };
                // The "." path hands the whole error item to the converter, which produces the
                // title text; the same item feeds the suggestion converter below.
                titleLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.OneWay, (IValueConverter)GetStaticResource("GetErrorTitleConverter")));
                titleLabel.LineBreakMode = LineBreakMode.WordWrap;
                // Android names a bundled font by file name plus "#" and family name; iOS uses the
                // font's own name only.
                titleLabel.FontFamily = new OnPlatform<string>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = "ChronicaPro-Regular.otf#ChronicaProRegular" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "ChronicaPro-Regular" }
                    }
                };
                layout.Children.Add(titleLabel);

                var suggestionLabel = new Label
                {
                    Margin = new Thickness(20, 0)
                };
                suggestionLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.OneWay, (IValueConverter)GetStaticResource("GetErrorResolverSuggestionConverter")));
                // A fixed light grey from hex, not a resource, so it does not follow the
                // StandardTextColor entry.
                suggestionLabel.TextColor = Color.FromHex("#DDDDDD");
                suggestionLabel.FontFamily = new OnPlatform<string>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = "ChronicaPro-Book.otf#ChronicaProBook" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "ChronicaPro-Book" }
                    }
                };
                layout.Children.Add(suggestionLabel);

                return layout;
            });
        }

        /// <summary>
        /// Used for the two loading texts: each is translated once when the page is built, centred,
        /// and wrapped within a 20-unit side margin.
        /// </summary>
        private Label CreateCenteredLabel(string textKey)
        {
            return new Label
            {
                Text = Translate(textKey),
                Style = (Style)GetStaticResource("ExplanationTextStyle"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = PlatformFont("ChronicaPro-Regular.otf#ChronicaProRegular", "ChronicaPro-Regular")
            };
        }

        /// <summary>
        /// Fills one grid row. The caller sizes that row to 1 unit, which makes it a thin white
        /// line.
        /// </summary>
        private static StackLayout CreateSeparator(int row)
        {
            var separator = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0)
            };
            Grid.SetRow(separator, row);
            return separator;
        }

        /// <summary>
        /// Adds one tappable image-and-label row. Both the image and the label run the same
        /// command. The action pair is passed swapped for the other row, so each image shows
        /// selected only when its own action is chosen.
        /// </summary>
        private void AddChoice(Grid grid, int row, string selectedAction, string otherAction, string commandPath, string textKey)
        {
            // No Source is set here; the style's triggers supply it from the current action.
            var image = new SvgCachedImage
            {
                HeightRequest = 26,
                WidthRequest = 26
            };
            Grid.SetColumn(image, 0);
            Grid.SetRow(image, row);
            AddTapCommand(image, commandPath);
            // A fresh style is made for each row because its triggers carry that row's own action
            // pair.
            image.Style = CreateChoiceImageStyle(selectedAction, otherAction);
            grid.Children.Add(image);

            var label = new Label
            {
                Text = Translate(textKey),
                Style = (Style)GetStaticResource("ExplanationTextStyle"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(label, 1);
            Grid.SetRow(label, row);
            AddTapCommand(label, commandPath);
            grid.Children.Add(label);
        }

        /// <summary>
        /// The image Source is set only by these triggers. If SelectedAction matches neither
        /// string, for example when it is null, the image stays blank.
        /// </summary>
        private static Style CreateChoiceImageStyle(string selectedAction, string otherAction)
        {
            // Example: with SelectedAction "TryAgain", row 0's first trigger matches and shows
            // SelectedImage. Row 1 (selected "ForceSyncFromServer", other "TryAgain") matches its
            // second trigger and shows UnselectedImage.
            var style = new Style(typeof(SvgCachedImage));
            style.Triggers.Add(CreateSourceTrigger(selectedAction, SelectedImage));
            style.Triggers.Add(CreateSourceTrigger(otherAction, UnselectedImage));
            return style;
        }

        /// <summary>
        /// Compares CurrentSyncError.SelectedAction against the action string. It resolves through
        /// the page BindingContext, just as the image does.
        /// </summary>
        private static DataTrigger CreateSourceTrigger(string action, string source)
        {
            // The trigger fires when the bound value equals the action string; any other value,
            // including null, leaves it inactive.
            var trigger = new DataTrigger(typeof(SvgCachedImage))
            {
                Binding = new Binding("CurrentSyncError.SelectedAction"),
                Value = action
            };
            trigger.Setters.Add(new Setter { Property = CachedImage.SourceProperty, Value = source });
            return trigger;
        }

        /// <summary>
        /// The binding is OneTime, so the command is read once from the binding context. Replacing
        /// the command property afterwards does not reach the gesture.
        /// </summary>
        private static void AddTapCommand(Xamarin.Forms.View view, string commandPath)
        {
            // A new recognizer is made per view, so the image and the label of one choice row each
            // get their own.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, BindingMode.OneTime));
            view.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Square Material buttons, 40 high, with colours from resources and translated text; the
        /// caller places them and sets when they show.
        /// </summary>
        private Button CreateButton(string textKey, string commandPath, Thickness margin)
        {
            var button = new Button
            {
                Visual = VisualMarker.Material,
                CornerRadius = 0,
                HeightRequest = 40,
                Margin = margin,
                BackgroundColor = (Color)GetStaticResource("ButtonColor"),
                TextColor = (Color)GetStaticResource("StandardTextColor"),
                Text = Translate(textKey)
            };
            // The binding is OneTime here as well, so a later replacement of the command object is
            // ignored.
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, BindingMode.OneTime));
            return button;
        }

        /// <summary>
        /// Looks in the page's own Resources first, then in the application's. The application
        /// indexer throws KeyNotFoundException when the key is in neither.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // TryGetValue also searches the merged dictionaries that the indexer skips.
            if (Resources.TryGetValue(key, out object value) || Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // TranslateExtension is used outside XAML by setting Text and calling ProvideValue
            // directly with no service provider. A non-string result would fail the cast with
            // InvalidCastException; a null one passes.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Returns null on any other platform, so the label falls back to the default font.
        /// </summary>
        private static string PlatformFont(string android, string ios)
        {
            // Compares Device.RuntimePlatform with the platform constants; for example, on Android
            // the first argument, the file-name-and-family form, is returned.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return ios;
                default:
                    return null;
            }
        }
    }
}
