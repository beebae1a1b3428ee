/*
 * Code-behind of the General options page view; it only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DirectConnect.Options.Pages
{
    public partial class GeneralOptionView : UserControl
    {
        public GeneralOptionView() : base()
        {
            InitializeComponent();
        }
    }
}
