namespace DirectConnect
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for AboutBox.xaml.
    /// </summary>
    public partial class AboutBox : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutBox"/> class.
        /// </summary>
        public AboutBox()
        {
            // Builds the visual tree declared in AboutBox.xaml.
            this.InitializeComponent();
        }
    }
}
