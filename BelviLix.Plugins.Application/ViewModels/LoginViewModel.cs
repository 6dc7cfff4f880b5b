/*
 * Holds the user name, password, title and information text for a login view on top of VMBase,
 * with no logic of its own.
 */
using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class LoginViewModel : VMBase
    {
        public LoginViewModel()
        {
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string Information { get; set; }
    }
}
