/*
 * Shows the image for the MtoData bound to Data, falling back to a shared SVG placeholder. Setting
 * Data runs DataPropertyChanged, which calls DataChanged. DataChanged shows the placeholder first.
 * For an MtoContainer it then either applies a path already in the session's container path cache
 * on the UI thread, or queues LoadImageTask in the background. LoadImageTask fetches the icon path
 * and applies it only if Data still holds the same container. LoadImageToUi checks the file's
 * first bytes to choose SVG or bitmap display and remembers the answer per path in the session
 * cache. For an SVG it sets SvgImageSrc, otherwise ImageSrc, and clears the other.
 */
using System;
using System.Threading.Tasks;
using AppUtils;
using AppUtils.Extensions;
using FFImageLoading.Svg.Forms;
using MobileApp.Session;
using MobileApp.Threading;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Stopwatch = AppUtils.VelrivikStopwatch;

namespace MobileApp.Controls
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataImageControl : ContentView
    {
        /// <summary>
        /// Fetched by DataChanged on the first non-null Data and kept after that; LoadImageToUi and
        /// LoadIconForContainer read it, so they can only run after that point.
        /// </summary>
        private AppSession _session;
        /// <summary>
        /// Static, so all instances share one placeholder source, created on first use by
        /// SetPlaceholderImage.
        /// </summary>
        private static SvgImageSource _placeholderImage;

        public static readonly BindableProperty DataProperty = BindableProperty.Create(
            nameof(Data),
            typeof(MtoData),
            typeof(DataImageControl),
            null,
            BindingMode.OneWay,
            null,
            DataPropertyChanged
        );

        public MtoData Data
        {
            get => (MtoData)GetValue( DataProperty );
            set => SetValue( DataProperty, value );
        }

        /// <summary>
        /// True selects the SVG source for display; LoadImageToUi and SetPlaceholderImage set it
        /// together with the matching source.
        /// </summary>
        private bool _displaySvgImage;
        public bool DisplaySvgImage 
        {  
            get => _displaySvgImage;
            set 
            {
                _displaySvgImage = value;
                OnPropertyChanged(nameof(DisplaySvgImage));
            }
        }

        private ImageSource _svgImageSrc;
        public ImageSource SvgImageSrc
        { 
            get => _svgImageSrc;
            set 
            {
                _svgImageSrc = value;
                OnPropertyChanged(nameof(SvgImageSrc));
            }
        }

        private ImageSource _imageSrc;
        public ImageSource ImageSrc
        { 
            get => _imageSrc;
            set 
            {
                _imageSrc = value;
                OnPropertyChanged(nameof(ImageSrc));
            }
        }

        public DataImageControl()
        {
            InitializeComponent();
            // Makes the control its own binding source, so its child elements bind to
            // DisplaySvgImage, SvgImageSrc and ImageSrc rather than to an outside context.
            BindingContext = this;
            
        }
        
        private async Task LoadImageTask(MtoContainer container)
        {
            var icon = await LoadIconForContainer(container);
            await UiThread.ExecuteOnUi(() =>
            {
                // The control may have been given new Data while the load ran.
                if (ReferenceEquals(Data, container))
                    LoadImageToUi(icon);
            });
        }

        private async Task DataChanged()
        {
            // A null Data changes nothing, so the last image shown stays on screen.
            if(Data == null)
                return;

            if (_session == null)
            {
                using (new AppUtils.VelrivikStopwatch("Get current session", false))
                    _session = AppSession.GetCurrentSession();
            }          
            
            // The placeholder goes up before any lookup so the previous item's image is not left
            // visible while the new one loads; Data of any type other than MtoContainer keeps it.
            SetPlaceholderImage();
            
            switch (Data)
            {
                case MtoContainer container:
                {
                    // A cached path is applied at once; otherwise the lookup is queued, and
                    // LoadImageTask discards the result if Data has moved on meanwhile.
                    if (_session.CachedData.DataImageCache.ContainerImagePathCache
                                                                .ContainsKey(container.Id))
                    {
                        await UiThread.ExecuteOnUi(() => 
                            LoadImageToUi(_session.CachedData.DataImageCache.ContainerImagePathCache[container.Id]));
                    }
                    else
                    {
                        _session.DataAccess.BackgroundQueues.QueueLoadImageTask(() => LoadImageTask(container));
                    }
                    
                    break;
                }
            }
                
        }

        /// <summary>
        /// Declared async void because a bindable property callback returns nothing, so exceptions
        /// from DataChanged do not reach the code that set Data.
        /// </summary>
        private async static void DataPropertyChanged(
            BindableObject bindable, 
            object oldvalue, 
            object newvalue
        )
        {
            if(!(bindable is DataImageControl dataImageControl))
                return;
            
            await dataImageControl.DataChanged();
        }

        private async Task<string> LoadIconForContainer(MtoContainer container)
        {
            var image = await _session.CachedData.DataImageCache.GetImage(container);

            // Null when the cache returns no image, which LoadImageToUi turns into the
            // placeholder.
            return image?.IconPath;
        }
        
        private void LoadImageToUi(string imagePath)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                SetPlaceholderImage();
                return;
            }
                
            
            bool isSvgImage;

            // Reads the first six bytes once per path and stores whether they begin with "<svg "
            // or "<?xml ", so later loads of the same file skip opening it.
            if (!_session.CachedData.DataImageCache.IsSvgImageCache.ContainsKey(imagePath))
            {
                using(new Stopwatch("Detecting if image is svg", false))
                using (var fs = System.IO.File.OpenRead(imagePath))
                {
                    var buffer = new byte[6];
                    fs.Read(buffer, 0, 6);
                    var text = buffer.GetText();
                    _session.CachedData.DataImageCache.IsSvgImageCache[imagePath] = text.StartsWith("<svg ") || text.StartsWith("<?xml ");
                }
            }

            if (!_session.CachedData.DataImageCache.IsSvgImageCache.TryGetValue(imagePath, out isSvgImage))
            {
                SetPlaceholderImage();
                return;
            }

            // Only one of the two sources is set below; the other is cleared so the hidden image
            // element keeps no stale source.
            DisplaySvgImage = isSvgImage;
            
            if (DisplaySvgImage)
            {
                using(new Stopwatch("Load svg from file and set source", false))
                {
                    SvgImageSrc = SvgImageSource.FromFile( imagePath );
                    ImageSrc = null;
                }
            }
            else
            {
                using(new Stopwatch("Set image source for non-svg", false))
                {
                    SvgImageSrc = null;
                    ImageSrc = imagePath;
                }
            }
        }

        private void SetPlaceholderImage()
        {
            using(new Stopwatch($"Set placeholder image", false))
            {
                if(_placeholderImage == null)
                    _placeholderImage = SvgImageSource.FromResource( "resource://MobileApp.Resources.Images.Svg.ImagePasswordMulti.svg".Replace("resource://", "") );
                
                DisplaySvgImage = true;
                SvgImageSrc = _placeholderImage;
            }
        }
    }
}
