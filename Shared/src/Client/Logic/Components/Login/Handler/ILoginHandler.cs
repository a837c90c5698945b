/*
 * Login handler contract with synchronous prerequisite and auto-login checks, asynchronous Start
 * and Process calls returning a LoginHandlerResult, and Finish taking a LoginState.
 */
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public enum LoginState
    {
        Setup,
        NeedsProcessing,
        Login,
        OnBoardingOtp,
        LoggingIn
    }
    
    public interface ILoginHandler
    {
        void CheckPrerequisites();
        /// <summary>
        /// Returns a bool and also hands back a LoginHandlerResult through the out parameter.
        /// </summary>
        bool AutoLogin(out LoginHandlerResult loginResult, bool allowAutoLogin, bool displayAction = false);
        Task<LoginHandlerResult> Start();
        Task<LoginHandlerResult> Start(ErrorMessage errorMessage, ErrorMessage logoutErrorMessage = null);
        Task<LoginHandlerResult> Process();
        void Finish(LoginState state);
    }
}
