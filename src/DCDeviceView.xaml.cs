using System.Windows.Controls;
using Pritebex.Toolkit;

namespace DirectConnect
{
	/// <summary>
	/// Interaction logic for DCDeviceView.xaml
	/// </summary>
	public partial class DCDeviceView : UserControl
	{
		/// <summary>
		/// The code-behind only loads the XAML. This view holds no logic of its own.
		/// </summary>
		public DCDeviceView()
		{
			this.InitializeComponent();
		}
	}
}
