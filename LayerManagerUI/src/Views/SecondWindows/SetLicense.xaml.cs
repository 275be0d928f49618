using System.Windows;

namespace LayerManagerUI.Views.SecondWindows
{
  /// <summary>
  /// Lets the user enter the licence key; LamaManager stores it in the .lama file when the dialog
  /// answers OK. The window neither makes nor checks a key.
  /// </summary>
  public partial class SetLicense
  {
    public string LicenseKey { get; set; }

    public SetLicense(string licenseKey)
    {
      LicenseKey = licenseKey;

      InitializeComponent();

      DataContext = this;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }
  }
}
