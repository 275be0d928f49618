using System.Windows;
using System.Windows.Controls;

namespace LayerManagerUI.Views
{
    /// <summary>
    /// A TextBox whose measured width does not grow with its text, so a long value does not widen
    /// the panel's grid column: it takes the width its layout gives it and scrolls its text.
    /// </summary>
    public class TextBoxThatDoesntResizeWithText : TextBox
    {
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(0, base.MeasureOverride(constraint).Height);
        }
    }
}
