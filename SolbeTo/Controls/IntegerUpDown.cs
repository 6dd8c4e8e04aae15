using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeTo.Controls
{
    /// <summary>
    /// A box for a whole number that the Up and Down keys step by one. Value is null while the text
    /// is no number.
    /// </summary>
    public class IntegerUpDown : TextBox
    {
        public int? Value
        {
            get => int.TryParse(Text, out var value) ? value : (int?)null;
            set => Text = value?.ToString();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = (Value ?? 0) + (e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }
    }
}
