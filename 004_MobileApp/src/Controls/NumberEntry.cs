using System.Globalization;
using Xamarin.Forms;

namespace MobileApp.Controls
{
    /// <summary>
    /// Entry for a number: Value is shown as text and typed text is parsed back into Value, rounded
    /// to a multiple of Step. Without IsDecimal only whole numbers are taken. Text that is no number
    /// is refused; empty text gives a null Value.
    /// </summary>
    public class NumberEntry : Entry
    {
        public static readonly BindableProperty IsDecimalProperty = BindableProperty.Create(
            nameof(IsDecimal), typeof(bool), typeof(NumberEntry), false);

        public static readonly BindableProperty IsReadonlyProperty = BindableProperty.Create(
            nameof(IsReadonly), typeof(bool), typeof(NumberEntry), false, propertyChanged: (bindable, oldValue, newValue) => ((NumberEntry)bindable).IsReadOnly = (bool)newValue);

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(decimal?), typeof(NumberEntry), null, BindingMode.TwoWay, propertyChanged: OnValueChanged);

        public static readonly BindableProperty StepProperty = BindableProperty.Create(
            nameof(Step), typeof(decimal), typeof(NumberEntry), 1m);

        public NumberEntry()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += OnTextChanged;
        }

        public bool IsDecimal
        {
            get => (bool)GetValue(IsDecimalProperty);
            set => SetValue(IsDecimalProperty, value);
        }

        public bool IsReadonly
        {
            get => (bool)GetValue(IsReadonlyProperty);
            set => SetValue(IsReadonlyProperty, value);
        }

        public decimal? Value
        {
            get => (decimal?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public decimal Step
        {
            get => (decimal)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                Value = null;
                return;
            }

            var style = IsDecimal ? NumberStyles.Number : NumberStyles.Integer;
            if (!decimal.TryParse(e.NewTextValue, style, CultureInfo.CurrentCulture, out var number))
            {
                // A sign or decimal separator typed first is kept until the number follows.
                if (e.NewTextValue != "-" && !(IsDecimal && e.NewTextValue.EndsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)))
                    Text = e.OldTextValue;
                return;
            }

            if (Step > 0)
                number = decimal.Round(number / Step) * Step;
            Value = number;
        }

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (NumberEntry)bindable;
            var value = (decimal?)newValue;
            var style = entry.IsDecimal ? NumberStyles.Number : NumberStyles.Integer;

            // Text that already reads as the value stays as typed (e.g. "1.50" for 1.5).
            if (decimal.TryParse(entry.Text, style, CultureInfo.CurrentCulture, out var shown) && shown == value)
                return;
            if (value == null && string.IsNullOrWhiteSpace(entry.Text))
                return;

            entry.Text = value?.ToString(CultureInfo.CurrentCulture);
        }
    }
}
