/*
 * Code-behind for the searching-result page. It only loads its XAML and has no logic of its own.
 */
using Pritebex.Toolkit;
using System.Windows.Controls;

namespace DirectConnect.Wizard.Pages
{    
    /// <summary>
    /// Interaction logic for SearchingResultView.xaml
    /// </summary>
    public partial class SearchingResultView : Page
    {
        public SearchingResultView()
        {
            InitializeComponent();
        }
    }    
}
