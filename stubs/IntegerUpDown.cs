// Stand-in for Xceed's IntegerUpDown (Extended.Wpf.Toolkit is not served here):
// a text box holding a whole number that never goes below Minimum.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        private int? value;

        /// <summary>
        /// Minimum starts at 0 here, unlike Xceed's IntegerUpDown, where it starts at int.MinValue,
        /// so negatives become 0 unless it is set.
        /// </summary>
        public int Minimum { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public int? Value
        {
            get { return value; }
            set
            {
                int? old = this.value;
                this.value = value < Minimum ? Minimum : value;
                if (Text != Convert.ToString(this.value))
                {
                    Text = Convert.ToString(this.value);
                }
                if (old != this.value)
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, this.value));
                }
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int typed;
            if (int.TryParse(Text, out typed))
            {
                Value = typed;
            }
        }
    }
}
