/*
 * Chooses which view contract to send based on the model's view type. The four connection states
 * get the connected contract built from the model, Login gets the login contract built from the
 * current view action, and any other value falls back to the setup contract. The constructor
 * creates all three builders once, and they share the same action center.
 */
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    public class ViewContractParser
    {
        private readonly SetupView _setupView;

        private readonly LoginView _loginView;

        private readonly ConnectedView _connectedView;

        public ViewContractParser(EmpowerActionCenter empowerActionCenter)
        {
            _setupView = new SetupView(empowerActionCenter);
            _loginView = new LoginView(empowerActionCenter);
            _connectedView = new ConnectedView(empowerActionCenter);
        }

        /// <summary>
        /// Returns object because the three contracts have different types, so callers must tell
        /// them apart. viewAction is used only for Login. The connected cases are the same four
        /// states that ModelData.IsLoggedIn treats as logged in.
        /// </summary>
        public object GetViewData(IViewAction viewAction, ModelData model)
        {
            switch (model.View)
            {
                case ModelViewType.Connecting:
                case ModelViewType.Connected:
                case ModelViewType.NoneConnected:
                case ModelViewType.PartiallyConnected:
                {
                    return _connectedView.GetContract(model);
                }
                case ModelViewType.Login:
                {
                    return _loginView.GetContract(viewAction);
                }
            }

            return _setupView.GetContract();
        }
    }
}
