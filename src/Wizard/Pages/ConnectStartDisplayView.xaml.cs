using System.Windows.Controls;

namespace DirectConnect.Wizard.Pages
{
	/// <summary>
	/// Interaction logic for ConnectStartDisplayView.xaml
	/// </summary>
	public partial class ConnectStartDisplayView : UserControl
	{
		/// <summary>
		/// The code-behind only loads the XAML. This wizard page holds no logic of its own.
		/// </summary>
		public ConnectStartDisplayView()
		{
			this.InitializeComponent();
		}
	}
}
