/*
 * Helpers for user-action requests. One looks up an action by id and checks its type; the other
 * submits an action and waits for it to finish. Each maps its outcome to a JSON-RPC result in an
 * out parameter and also returns a bool. The submit path goes through a private helper that
 * requires an IProcessingAction, creates its completion task before running the action, then
 * blocks on that task before reading the action's error messages.
 */
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Extensions;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using System;
using System.Linq;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Utilities
{
    public static class EmpowerUserActionUtilities
    {
        /// <summary>
        /// The out result starts as GeneralSuccess and is replaced only on failure. validatedAction
        /// stays at its default whenever false is returned.
        /// </summary>
        public static bool ValidateUserAction<TActionType>(string id,
                                                           EmpowerActionCenter empowerActionCenter,
                                                           out TActionType validatedAction,
                                                           out EmpowerJsonRpcResult jsonRpcResult)
        {
            jsonRpcResult = EmpowerJsonRpcReturnCodes.GeneralSuccess;
            validatedAction = default(TActionType);

            var currentAction = empowerActionCenter.GetAction(id);
            // An unknown id gives the not-found code, which is kept apart from the general error
            // used for a type mismatch.
            if (currentAction == null)
            {
                jsonRpcResult = EmpowerJsonRpcReturnCodes.UaRequestNotFoundError;
                return false;
            }

            if (!(currentAction is TActionType specificAction))
            {
                jsonRpcResult = EmpowerJsonRpcReturnCodes.GeneralError;
                return false;
            }

            validatedAction = specificAction;

            return true;
        }

        public static bool ProcessActionSubmit(IUserAction userAction, out EmpowerJsonRpcResult jsonRpcResult)
        {
            // Submit is passed as a delegate so the shared helper can wrap it with the wait and
            // the error collection.
            return ProcessAction(userAction, action => action.Submit(), out jsonRpcResult);
        }

        private static bool ProcessAction(IAction action, Action<IAction> actionFunc, out EmpowerJsonRpcResult jsonRpcResult)
        {
            jsonRpcResult = null;
            
            // A null action or one that is not an IProcessingAction is rejected with the internal
            // error code before anything runs.
            if (!(action is IProcessingAction processingAction))
            {
                jsonRpcResult = EmpowerJsonRpcReturnCodes.InternalError;
                return false;
            }

            // The completion task is created before actionFunc runs, so a completion raised during
            // Submit can still be observed. 30000 is passed as its limit.
            var onComplete = processingAction.CreateCompletionTask(30000);
            actionFunc(action);

            // Result blocks the calling thread until the task ends. A false result maps to the
            // timeout code.
            if (!onComplete.Result)
            {
                jsonRpcResult = EmpowerJsonRpcReturnCodes.TimeoutError;
                return false;
            }

            // Null entries are skipped and the messages are joined with " - ". For example,
            // messages "A" and "B" give "A - B", which is returned as error code -10.
            var errorMessgeString = string.Join(" - ", action.GetErrorMessages().Where(err => err != null).Select(err => err.Message));
            if (!string.IsNullOrEmpty(errorMessgeString))
            {
                jsonRpcResult = EmpowerJsonRpcResult.CreateError(-10, errorMessgeString);
                return false;
            }

            // Success is reported only when the action completed in time and left no error
            // messages.
            jsonRpcResult = EmpowerJsonRpcReturnCodes.GeneralSuccess;
            return true;
        }
    }
}
