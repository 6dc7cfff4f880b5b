/*
 * Code-behind for a modal login dialog. It focuses the user name box when it opens, and on the
 * button click it copies the password into the view model before closing with a true result.
 */
using System.Windows;
using System.Windows.Input;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView(LoginViewModel viewmodel)
        {
            InitializeComponent();
            this.DataContext = viewmodel;

            FocusManager.SetFocusedElement(this, this.TxtBxUserName);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {                        
            var vm = this.DataContext as LoginViewModel;

            if (vm != null)
            {
                // The password is read from the password box here rather than bound, so the view
                // model receives it only on this click.
                vm.Password = PasswrdBx.Password;
            }

            DialogResult = true;
            Close();
        }
    }
}
