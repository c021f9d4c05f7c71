using System;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// Date picker bound to a nullable date: NullableDate is shown through Date (today while it is
    /// null), and a picked date is written back to NullableDate.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(
            nameof(NullableDate), typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay, propertyChanged: OnNullableDateChanged);

        private bool _settingDate;

        public CustomDatePicker()
        {
            DateSelected += (sender, args) =>
            {
                if (!_settingDate)
                    NullableDate = args.NewDate;
            };
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        private static void OnNullableDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (CustomDatePicker)bindable;
            picker._settingDate = true;
            picker.Date = ((DateTime?)newValue ?? DateTime.Today).Date;
            picker._settingDate = false;
        }
    }
}
