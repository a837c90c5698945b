using System;
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Profile;
using Shared.Client.Tokens;
using Shared.Client.Vpn;
using Shared.Communication.JsonRpc.Types;
using Shared.Debug;
using Shared.Utility;
using Shared.Utility.Json;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing
{
	/// <summary>
	/// Pushes the app model to the front end as set-model contracts, one per state change, skipping
	/// any whose JSON equals the last one sent.
	/// </summary>
	public class EmpowerOutgoingContractLogic : IDisposable
	{
		private readonly EmpowerActionCenter _empowerActionCenter;
		private readonly EmpowerContractSender _contractSender;
		private readonly ViewContractParser _viewContractParser;
		private ModelData _appModel;
		private SetModelContract _lastSetModelContract;
		private readonly object _modelLock = new object();

		public EmpowerOutgoingContractLogic(EmpowerActionCenter empowerActionCenter, EmpowerContractSender contractSender)
		{
			_appModel = new ModelData(empowerActionCenter.AppSettings);
			_empowerActionCenter = empowerActionCenter;
			_contractSender = contractSender;
			_viewContractParser = new ViewContractParser(_empowerActionCenter);
			// Every handler subscribed here must be removed in Dispose, or the action center keeps
			// this instance alive and it keeps sending.
			_empowerActionCenter.OnUserActionsUpdated += HandleUpdatedUserActions;
			_empowerActionCenter.OnCurrentViewUpdated += HandleUpdatedView;
			_empowerActionCenter.OnViewActionUpdated += HandleUpdatedViewAction;
			_empowerActionCenter.OnSitesUpdated += HandleUpdatedSites;
			_empowerActionCenter.OnAppShortcutsUpdated += HandleUpdatedAppShortcuts;
			_empowerActionCenter.OnAppSettingsUpdated += HandleUpdatedAppSettings;
			_empowerActionCenter.OnSessionDetailsUpdated += HandleUpdatedSessionDetails;
			_empowerActionCenter.OnSendCurrentState += HandleSendState;
			_empowerActionCenter.OnEntitlementListUpdated += HandleEntitlementUpdate;
		}

		public void Dispose()
		{
			_empowerActionCenter.OnUserActionsUpdated -= HandleUpdatedUserActions;
			_empowerActionCenter.OnCurrentViewUpdated -= HandleUpdatedView;
			_empowerActionCenter.OnViewActionUpdated -= HandleUpdatedViewAction;
			_empowerActionCenter.OnSitesUpdated -= HandleUpdatedSites;
			_empowerActionCenter.OnAppShortcutsUpdated -= HandleUpdatedAppShortcuts;
			_empowerActionCenter.OnAppSettingsUpdated -= HandleUpdatedAppSettings;
			_empowerActionCenter.OnSessionDetailsUpdated -= HandleUpdatedSessionDetails;
			_empowerActionCenter.OnSendCurrentState -= HandleSendState;
			_empowerActionCenter.OnEntitlementListUpdated -= HandleEntitlementUpdate;
		}

		private void HandleSendState(ModelData model)
		{
			// Replaces the whole cached model, so fields set by earlier handlers are dropped in
			// favour of the supplied snapshot.
			_appModel = model;
			SendModel();
		}

		private void HandleEntitlementUpdate(List<SiteEntitlements> siteEntitlements)
		{
			_appModel.SiteEntitlements = siteEntitlements;
			SendModel();
		}

		private void HandleUpdatedView(ModelViewType view)
		{
			_appModel.View = view;
			SendModel();
		}

		private void HandleUpdatedViewAction(IViewAction viewAction)
		{
			// Only an onboarding OTP action triggers a resend; any other view action change is
			// ignored here.
			if (viewAction is OnBoardingOtpAction == false)
			{
				return;
			}
			SendModel();
		}

		private void HandleUpdatedUserActions(List<IUserAction> userActions)
		{
			_appModel.UserActions = userActions;
			SendModel();
		}

		private void HandleUpdatedSites(List<Site> sites)
		{
			_appModel.Sites = sites;
			SendModel();
		}

		private void HandleUpdatedAppShortcuts(List<AppShortcut> appShortcuts)
		{
			_appModel.AppShortcuts = appShortcuts;
			SendModel();
		}

		private void HandleUpdatedAppSettings(AppSettings appSettings)
		{
			// Only AutoStart is copied; the other settings keep the values the cached model
			// already holds.
			_appModel.AppSettings.AutoStart = appSettings.AutoStart;
			SendModel();
		}

		private void HandleUpdatedSessionDetails(SessionDetailsContract sessionDetails)
		{
			_appModel.SessionDetails = sessionDetails;
			SendModel();
		}

		private void SendModel()
		{
			// The model is built, compared, stored and sent under one lock, so two threads cannot
			// both send the same model, nor an older one after a newer.
			lock (_modelLock)
			{
				// The view is always re-read from the action center, so a view set by a handler is
				// overwritten before sending.
				_appModel.View = _empowerActionCenter.CurrentView;
				var viewAction = _empowerActionCenter.ViewAction;
				// On the login view with no view action there is nothing to show, so no model is sent.
				if (_appModel.View == ModelViewType.Login && viewAction == null)
				{
					return;
				}

				var model = CreateAppModel(viewAction, _appModel);
				if (CompareJson(model, _lastSetModelContract))
				{
					return;
				}
				_lastSetModelContract = model;
				_contractSender.SendSetModel(model);
			}
		}

		/// <summary>
		/// Compares by serialized JSON because the contracts do not override equality; two equal
		/// field sets give the same string.
		/// </summary>
		private static bool CompareJson(SetModelContract contract, SetModelContract otherContract)
		{
			if (contract == otherContract)
			{
				return true;
			}

			// A null contract never equals a non-null one, so the first model after construction
			// is always sent.
			if ((contract == null) || (otherContract == null))
			{
				return false;
			}

			var json = Serializer.ToJson(contract);
			var otherJson = Serializer.ToJson(otherContract);
			return (json == otherJson);
		}

		private SetModelContract CreateAppModel(IViewAction viewAction, ModelData model)
		{
			var appSettingsContract = new AppSettingsDataContract
			{
				AutoStart = model.AppSettings.AutoStart,
				AutoSaml = model.AppSettings.AutoSaml,
				ClientType = model.AppSettings.ClientType.ToString(),
				RingfenceEnabled = _empowerActionCenter.RingfenceRules.Count > 0,
				Profiles = model.AppSettings.Setup.ProfileIds,
				SelectedProfile = model.AppSettings.Setup.SelectedProfile?.ExtractedId,
			};
			return new SetModelContract
			{
				View = Enum.GetName(typeof(ModelViewType), model.View)?.ToLower(),
				AppSettings = appSettingsContract,
				SessionDetails = model.SessionDetails,
				ViewData = _viewContractParser.GetViewData(viewAction, model),
			};
		}

		public static SetupContract CreateSetupContract(EmpowerActionCenter empowerActionCenter)
		{
			var setup = empowerActionCenter.AppSettings.Setup;
			return new SetupContract
			{
				UserApproval = setup.UserApproval,
				IsCreated = setup.Created,
				DisplayName = setup.DisplayName,
				SelectedProfile = setup.SelectedProfile?.CreateOutgoingContract()
			};
		}

	}
}
