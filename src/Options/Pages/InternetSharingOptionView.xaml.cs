namespace DirectConnect.Options.Pages
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for InternetSharingOptionView.xaml
  /// </summary>
  public partial class InternetSharingOptionView : UserControl
  {
    /// <summary>
    /// InitializeComponent loads the XAML; the view holds no logic of its own.
    /// </summary>
    public InternetSharingOptionView()
    {
      this.InitializeComponent();
    }
  }
}
