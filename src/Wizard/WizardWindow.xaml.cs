/*
 * Hosts the shared wizard window, which the wizard service fills with one page at a time. It
 * offers pages an attached WizardIcon string. It also holds a GoBackCommand that the service
 * supplies and clears, and a CanEscape flag that decides whether Escape closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pritebex.Toolkit.Controls;

namespace DirectConnect.Wizard
{
    public partial class WizardWindow : Window
    {
        public WizardWindow()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty WizardIconProperty =
            DependencyProperty.RegisterAttached("WizardIcon", typeof(string), typeof(WizardWindow),
                       new PropertyMetadata(null));

        public static string GetWizardIcon(DependencyObject obj)
        {
            return (string)obj.GetValue(WizardIconProperty);
        }

        public static void SetWizardIcon(DependencyObject obj, string value)
        {
            obj.SetValue(WizardIconProperty, value);
        }

        public static readonly DependencyProperty GoBackCommandProperty =
            DependencyProperty.Register("GoBackCommand", typeof(ICommand), typeof(WizardWindow),
                        new PropertyMetadata(null));

        public ICommand GoBackCommand
        {
            get
            {
                return (ICommand)this.GetValue(WizardWindow.GoBackCommandProperty);
            }
            set
            {
                this.SetValue(WizardWindow.GoBackCommandProperty, value);
            }
        }

        /// <summary>
        /// Registered under the name CanEscape despite the field's name. The default of true lets
        /// Escape close the window until a binding or a caller sets it to false.
        /// </summary>
        public static readonly DependencyProperty MyPropertyProperty =
            DependencyProperty.Register("CanEscape", typeof(bool), typeof(WizardWindow),
            new PropertyMetadata(true));

      
        public bool CanEscape
        {
            get { return (bool)GetValue(MyPropertyProperty); }
            set { SetValue(MyPropertyProperty, value); }
        }
        

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Escape && this.CanEscape == true)
            {
                // Closing still runs the service's Closing handler, which cancels this close when
                // the current page refuses to exit.
                this.Close();
            }
        }
    }
}
