namespace DirectConnect.Options
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : Window
    {
        /// <summary>
        /// Plain window; its pages are supplied by the bound view model.
        /// </summary>
        public OptionsWindow()
        {
            InitializeComponent();
        }
    }
}
