/*
 * Shows an ExcelSettings object in a modal dialog whose XAML bindings edit it. Preview handlers
 * decide what typed text and which keys get through to the text boxes. OK closes the dialog with a
 * true DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using LayerManager.Base;
using LayerManagerUI.Helpers;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using TextBox = System.Windows.Controls.TextBox;
using TextCompositionEventHandler = System.Windows.Input.TextCompositionEventHandler;
using UserControl = System.Windows.Controls.UserControl;

namespace LayerManagerUI.Views.SecondWindows
{
  public partial class SetExcelSettings
  {
    public ExcelSettings LmExportSettings { get; set; }

    public SetExcelSettings(ExcelSettings settings)
    {
      LmExportSettings = settings;

      InitializeComponent();

      // This runs after InitializeComponent, so the bindings declared in XAML resolve against the
      // settings passed in and write to LmExportSettings.
      DataContext = LmExportSettings;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      // The caller reads LmExportSettings when ShowDialog returns true.
      DialogResult = true;
      Close();
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      var textBox = sender as TextBox;

      if (textBox != null)
      {
        // The box's content is overwritten by each input, so it never holds more than the last
        // typed text.
        textBox.Text = e.Text;
        e.Handled = true;
      }
    }

    private void TextBoxInteger_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      var textBox = sender as TextBox;

      if (textBox != null)
      {
        var regex = WPFHelper.GetRegexFromType(typeof(int));
        if (regex != null)
        {
          // A match on the helper's regex swallows the input, and a non-match replaces the
          // content. When the helper returns null, the event stays unhandled and WPF inserts the
          // text as usual.
          var hasNonDigit = regex.IsMatch(e.Text);

          if (hasNonDigit)
          {
            e.Handled = hasNonDigit;
          }
          else
          {
            textBox.Text = e.Text;
            e.Handled = true;
          }
        }
      }
    }

    private void TextSpace_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Handling these keys at key-down keeps them from editing the box.
      if (e.Key == Key.Space || e.Key == Key.Delete || e.Key == Key.Return || e.Key == Key.Escape ||
          e.Key == Key.Cancel || e.Key == Key.Clear || e.Key == Key.OemBackTab)
        e.Handled = true;
    }
  }
}
