using System.Windows;
using seldanix.ViewModels;

namespace seldanix.Views
{
    /// <summary>
    /// A PasswordBox can't be bound, so the password is handed to the view model here, and the
    /// saved one is shown when the view gets its model.
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                LoginViewModel model = DataContext as LoginViewModel;
                if (model != null && UserPassword.Password != model.UserPassword)
                {
                    UserPassword.Password = model.UserPassword ?? "";
                }
            };
        }

        private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginViewModel model = DataContext as LoginViewModel;
            if (model != null)
            {
                model.UserPassword = UserPassword.Password;
            }
        }
    }
}
