/*
 * Draws a compact strip of colored bars, one per data tag, inside a thin black frame. Setting
 * DataTags triggers CreateTags. CreateTags clears the grid, then calls FillDataTags. FillDataTags
 * matches each data tag's TagId against the session's cached tag list and keeps at most
 * TagElementsCount matches. CreateTags then adds one equal-width column and one colored BoxView
 * per kept tag. A version counter discards results from an earlier rebuild if a newer one started
 * while it was awaiting the cache.
 */
namespace MobileApp.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using OfflineAccessDataLayer.Database.JalrotorEntity;
    using OfflineAccessDataLayer.Database.MtoEntity;
    using Xamarin.Forms;

    public class CompactListTagControl : ContentView
    {
        public const int DefaultTagElementsCount = 3;
        /// <summary>
        /// Changing this property is the only thing that rebuilds the bars.
        /// </summary>
        public static readonly BindableProperty DataTagsProperty = BindableProperty.Create("DataTags", typeof(List<JalrotorDataTag>), typeof(CompactListTagControl), null, BindingMode.OneWay, null, DataTagsChanged);
        /// <summary>
        /// No change handler is attached, so a new count is used only at the next DataTags change.
        /// </summary>
        public static readonly BindableProperty TagElementsCountProperty = BindableProperty.Create("TagElementsCount", typeof(int), typeof(CompactListTagControl), DefaultTagElementsCount,BindingMode.OneWay);

        private readonly MobileApp.Session.AppSession _session;
        private readonly Frame _contentFrame;
        private readonly Grid _tagsGrid;
        /// <summary>
        /// Increments on every rebuild so a rebuild that resumes after its await can tell whether
        /// it has been overtaken.
        /// </summary>
        private int _createTagsVersion;

        public List<JalrotorDataTag> DataTags
        {
            get => (List<JalrotorDataTag>)GetValue(DataTagsProperty);
            set => SetValue(DataTagsProperty, value);
        }

        public int TagElementsCount
        {
            get => (int)GetValue(TagElementsCountProperty);
            set => SetValue(TagElementsCountProperty, value);
        }

        public CompactListTagControl()
        {
            // Stays null when no session delegate is registered, because of the null-conditional
            // invoke.
            _session = MobileApp.Session.AppSession.GetCurrentSession?.Invoke();
            // Fixed narrow width: 20 on Android, 16 on other platforms.
            this.WidthRequest = Device.RuntimePlatform == Device.Android ? 20 : 16;
            _contentFrame = new Frame()
            {
                Padding = new Thickness(1),
                BorderColor = Color.Black,
                CornerRadius = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HasShadow = false
            };

            _tagsGrid = new Grid() { ColumnSpacing = 0 };
            _contentFrame.Content = _tagsGrid;
            Content = _contentFrame;
        }

        async Task CreateTags()
        {
            if (_tagsGrid == null)
                return;

            var tags = this.DataTags;
            var version = ++_createTagsVersion;

            // The grid is emptied before the await, so it stays blank until the cache lookup
            // completes.
            _tagsGrid.Children.Clear();
            _tagsGrid.ColumnDefinitions.Clear();

            if (tags != null && tags.Count > 0)
            {
                var dataTags = await FillDataTags(tags,  TagElementsCount);
                // If DataTags changed during the await, a newer call now owns the grid and this
                // result is dropped.
                if (version != _createTagsVersion)
                    return;
                if (dataTags.Count > 0)
                {
                    int currentTag = 0;
                    foreach (var dataTag in dataTags)
                    {
                        // Each column is Star-sized, so three kept tags each get one third of the
                        // width.
                        _tagsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                        // The running index becomes the column, so a tag whose color cannot be
                        // converted leaves its column defined but empty.
                        var tagView = CreateTagElement(dataTag.Tag,dataTags.Count,currentTag++);
                        if (tagView != null)
                            _tagsGrid.Children.Add(tagView);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the matched cache entry into each input item's Tag property, so the caller's
        /// objects are changed.
        /// </summary>
        private async Task<IList<JalrotorDataTag>> FillDataTags(List<JalrotorDataTag> dataTags, int maxCount)
        {
            if (dataTags == null || dataTags.Count == 0)
                return new List<JalrotorDataTag>();

            var takenTags = new List<JalrotorDataTag>();
            var tags = await _session.CachedData.TagCache.GetList();
            if (tags == null || tags.Count < 1)
                return takenTags;

            foreach (var dataTag in dataTags)
            {
                // Linear search of the cache for each data tag; items without a matching Id are
                // skipped and do not count toward maxCount.
                var tag = tags.FirstOrDefault(t => t.Id == dataTag.TagId);
                if (tag != null)
                {
                    dataTag.Tag = tag;
                    takenTags.Add(dataTag);
                    // The limit is checked after adding, so a maxCount of zero or less still
                    // yields one tag.
                    if (takenTags.Count >= maxCount)
                        break;
                }
            }
            return takenTags;
        }

        private BoxView CreateTagElement(MtoTag tag, int maxAmount, int currentCount)
        {
            if (tag == null)
                return null;

            // A color that does not convert yields null and no element is created.
            var color = MobileApp.Utils.TagHelper.ConvertTagColor(tag.Color);
            if (!color.HasValue)
                return null;

            BoxView element = new BoxView()
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = color.Value
            };

            element.SetValue(Grid.ColumnProperty, currentCount);
            return element;
        }

        static void DataTagsChanged(BindableObject sender, object oldValue, object newValue)
        {
            var control = (CompactListTagControl)sender;
            // The returned task is not awaited, so the rebuild finishes asynchronously after the
            // property change.
            control?.CreateTags();
        }
    }
}
