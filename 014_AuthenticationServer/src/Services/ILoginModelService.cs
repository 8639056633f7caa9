using AuthenticationServer.ViewModels.Web.Account;
using System.Threading.Tasks;

namespace AuthenticationServer.Services
{
    /// <summary>
    /// Model helper for the login process.
    /// </summary>
    public interface ILoginModelService
    {
        /// <summary>
        /// Builds the login view model asynchronous.
        /// </summary>
        /// <param name="returnUrl">The return URL.</param>
        /// <returns></returns>
        Task<LoginViewModel> BuildLoginViewModelAsync(string returnUrl);

        /// <summary>
        /// Builds the login view model asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        Task<LoginViewModel> BuildLoginViewModelAsync(LoginViewModel model);
    }
}
