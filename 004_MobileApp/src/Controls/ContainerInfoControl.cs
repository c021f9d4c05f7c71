/*
 * Renders a list of container info fields as one tail-truncated label. When the bindable
 * ContainerInfo value changes, ContainerInfoChanged clears the hosting StackLayout and turns each
 * field into a Span of a single FormattedString. URLs and emails appear only if they validate,
 * dates appear in local long-date form, and other types show their raw value. A shared static
 * command opens a URL string with the system launcher.
 */
using AppUtils.Extensions;
using MobileApp.Utils;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Globalization;

namespace MobileApp.Controls
{
    public class ContainerInfoControl : ContentView
    {
        #region BindableProperties
        public static BindableProperty ContainerInfoProperty = BindableProperty.Create(
                propertyName: "ContainerInfo",
                returnType: typeof(List<MtoContainerInfoField>),
                declaringType: typeof(ContainerInfoControl),
                defaultValue: null,
                propertyChanged: ContainerInfoChanged);

        #endregion

        #region Fields
        private List<MtoContainerInfoField> _containerInfo;
        /// <summary>
        /// Not referenced by the code here.
        /// </summary>
        public const string ZeroWidthWhitespace = "\u200B"; // ZERO WIDTH WHITESPACE (U+200B), in hex: E2 80 8B
        private static DelegateCommand<string> _infoUrlTappedCommand;
        #endregion

        #region Properties

        /// <summary>
        /// Container expandable info
        /// </summary>
        public List<MtoContainerInfoField> ContainerInfo
        {
            get => _containerInfo;
            // Assigns a plain backing field instead of calling SetValue, so ContainerInfoChanged
            // runs only when ContainerInfoProperty itself is set, for example through a binding.
            set
            {
                _containerInfo = value;
                OnPropertyChanged("ContainerInfo");
            }
        }

        #endregion

        public ContainerInfoControl()
        {
            Content = new StackLayout();
        }

        private static void ContainerInfoChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if ((bindable as ContainerInfoControl)?.Content is StackLayout stackLayout)
            {
                stackLayout.Children.Clear();
                // A null or non-list value leaves the layout empty.
                if (!(newvalue is List<MtoContainerInfoField> list))
                    return;

                var fs = new FormattedString();
                // Spans are appended with no separator, so all the field values run together in
                // one line of text.
                foreach (var info in list)
                {
                    switch (info.FieldType)
                    {
                        case MtoContainerInfoFieldType.Url:
                            // Keeps the text as supplied (empty if null) for display, while the
                            // corrected form is used only for validation.
                            var tmpVal = info.Value ?? "";
                            info.Value = info.Value.CheckAndCorrectUrl();
                            if (info.Value.IsValidUrl())
                            {
                                fs.Spans.Add(new Span()
                                {
                                    Text = tmpVal
                                });
                            }
                            break;
                        
                        case MtoContainerInfoFieldType.Email:
                            if (info.Value.IsValidEmail())
                            {
                                fs.Spans.Add(new Span()
                                {
                                    Text = info.Value
                                });
                            }
                            break;

                        case MtoContainerInfoFieldType.Date:
                            if (info.ValueDateUtc.HasValue)
                            {
                                // The stored UTC value is converted to device local time, and "D"
                                // gives the current culture's long date pattern.
                                var localTime = info.ValueDateUtc.Value.ToLocalTime();
                                fs.Spans.Add(new Span()
                                {
                                    Text = string.Format(CultureInfo.CurrentCulture, "{0:D}",localTime)
                                });
                            }
                            break;

                        default:
                            fs.Spans.Add(new Span()
                            {
                                Text = info.Value
                            });
                            break;
                    }
                }

                var label = new Label
                {
                    FormattedText = fs,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 14
                };

                // Platforms other than iOS and Android keep the default font.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        label.FontFamily = "ChronicaPro-Regular";
                        break;

                    case Device.Android:
                        label.FontFamily = "ChronicaPro-Regular.otf#ChronicaPro-Regular";
                        break;
                }


                stackLayout.Children.Add(label);
            }
        }

        /// <summary>
        /// Created lazily on first access and shared by every instance because the field is static.
        /// </summary>
        public static DelegateCommand<string> InfoUrlTappedCommand => _infoUrlTappedCommand ?? (_infoUrlTappedCommand = new DelegateCommand<string>(InfoUrlTapped));

        private static void InfoUrlTapped(string url)
        {
            // Requires an absolute URI string; a relative or malformed string throws
            // UriFormatException here.
            var uri = new Uri(url);
            Launcher.OpenAsync(uri);
        }

    }
}
