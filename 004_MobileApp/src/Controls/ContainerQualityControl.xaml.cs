/*
 * Turns two bindable integers into display state for a quality indicator. Setting Quality recolors
 * IndicatorColor by calling PasswordQualityHelper with the value and a maximum of 100. Setting
 * QualityLevel switches ShowFirst, ShowSecond and ShowThird on cumulatively. Each of these derived
 * properties raises OnPropertyChanged, so anything bound to them refreshes as soon as a callback
 * assigns it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerQualityControl : ContentView
    {
        /// <summary>
        /// The default is 0, and the callback runs only when the value changes, so IndicatorColor
        /// keeps its field default until a different Quality is set.
        /// </summary>
        public static BindableProperty QualityProperty = BindableProperty.Create(nameof(Quality), typeof(int), typeof(ContainerQualityControl), default, BindingMode.OneWay, null, QualityPropertyChanged);
        /// <summary>
        /// Like Quality, this defaults to 0, and the Show flags start false, so setting 0 on a
        /// fresh control changes nothing.
        /// </summary>
        public static BindableProperty QualityLevelProperty = BindableProperty.Create(nameof(QualityLevel), typeof(int), typeof(ContainerQualityControl), default, BindingMode.OneWay, null, QualityLevelPropertyChanged);


        public int Quality
        {
            set
            {
                SetValue(QualityProperty, value);

            }
            get
            {
                return (int)(GetValue(QualityProperty));
            }
        }

        public int QualityLevel
        {
            set
            {
                SetValue(QualityLevelProperty, value);

            }
            get
            {
                return (int)(GetValue(QualityLevelProperty));
            }
        }

        private bool _showFirst;
        /// <summary>
        /// This is a plain field-backed property, not bindable; it is assigned only from
        /// QualityLevelPropertyChanged.
        /// </summary>
        public bool ShowFirst
        {
            get { return _showFirst; }
            set
            {
                _showFirst = value;
                OnPropertyChanged(nameof(ShowFirst));
            }
        }

        private bool _showSecond;
        public bool ShowSecond
        {
            get { return _showSecond; }
            set
            {
                _showSecond = value;
                OnPropertyChanged(nameof(ShowSecond));
            }
        }


        private bool _showThird;
        public bool ShowThird
        {
            get { return _showThird; }
            set
            {
                _showThird = value;
                OnPropertyChanged(nameof(ShowThird));
            }
        }

        private Color _indicatorColor;
        /// <summary>
        /// This is assigned only from QualityPropertyChanged and raises OnPropertyChanged so bound
        /// views recolor.
        /// </summary>
        public Color IndicatorColor
        {
            get { return _indicatorColor; }
            set
            {
                _indicatorColor = value;
                OnPropertyChanged(nameof(IndicatorColor));
            }
        }

        public ContainerQualityControl()
        {
            InitializeComponent();

        }

        static void QualityPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The callback is static and shared by every instance, so it casts to reach the one
            // whose value changed.
            var element = bindable as ContainerQualityControl;
            if (element == null)
                return;

            // If the value is not an int, the code falls back to Transparent instead of calling
            // the helper.
            if (newvalue is int x)
            {
                element.IndicatorColor = Utils.PasswordQualityHelper.GetPasswordQualityColor(x,100);
            }
            else
            {
                element.IndicatorColor = Color.Transparent;
            }
        }

        static void QualityLevelPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var element = bindable as ContainerQualityControl;
            if (element == null)
                return;

            // The flags fill in cumulatively: for example, 2 shows the first and second but not
            // the third. Values outside 0 to 3, such as 5 or -1, match no branch and leave the
            // previous flags as they were.
            if (newvalue is int ql)
            {
                if (ql == 0)
                {
                    element.ShowFirst = false;
                    element.ShowSecond = false;
                    element.ShowThird = false;
                }
                else if (ql == 1)
                {
                    element.ShowFirst = true;
                    element.ShowSecond = false;
                    element.ShowThird = false;
                }
                else if (ql == 2)
                {
                    element.ShowFirst = true;
                    element.ShowSecond = true;
                    element.ShowThird = false;
                }
                else if (ql == 3)
                {
                    element.ShowFirst = true;
                    element.ShowSecond = true;
                    element.ShowThird = true;
                }
            }
        }
    }
}
