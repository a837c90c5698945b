/*
 * Runs push-notification OTP validation for an OTP action on a background task and reports the
 * outcome later. Activation starts Logic.ValidateOtp with the fixed value "push". When that call
 * ends without cancellation, the task is marked HasResult and the action is enqueued again.
 * HandlePushResult, reached from Process, then waits on the finished task and either removes the
 * request or shows the ErrorMessageException it raised. The action's PushTask field, with its
 * Canceled and HasResult flags, is the state shared by the handlers, the task and
 * HandlePushResult.
 */
using System;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.Logic.Components.UserAction
{
    public partial class OtpRemedyHandler : UserActionLifeCycleHandler
    {
        internal void StartOtpTask(OtpAction action)
        {
            // The OnUserInput handler below calls this method again to retry, so this reset runs
            // before every re-registration of the handlers.
            action.ResetEvents();
            action.OnActivate += () =>
                                 {
                                     var pushTask = new PushOtpTask();
                                     pushTask.Task = System.Threading.Tasks.Task.Run(() =>
                                                                                     {
                                                                                         try
                                                                                         {
                                                                                             // Canceled is passed by ref, so ValidateOtp reads
                                                                                             // the live field and sees a cancel or deactivation
                                                                                             // made while the push is still pending.
                                                                                             Logic.ValidateOtp(new Types.Otp.OtpRequestInformation(action.RemedyProperties,
                                                                                                                                                  "push",
                                                                                                                                                  null,
                                                                                                                                                  action.Timeout,
                                                                                                                                                  true, 
                                                                                                                                                  false,
                                                                                                                                                  action.SendPassword), 
                                                                                                               ref pushTask.Canceled);
                                                                                         }
                                                                                         finally
                                                                                         {
                                                                                             // The finally runs whether ValidateOtp returned or
                                                                                             // threw; a thrown exception stays in the Task and
                                                                                             // surfaces when HandlePushResult waits on it.
                                                                                             // HasResult is set before EnqueueAction because
                                                                                             // HandlePushResult's guard checks it.
                                                                                             if (!pushTask.Canceled)
                                                                                             {
                                                                                                 pushTask.HasResult = true;
                                                                                                 Logic.EnqueueAction(action);
                                                                                             }
                                                                                         }
                                                                                     });
                                     action.PushTask = pushTask;
                                 };

            action.OnDeactivate += () =>
                                   {
                                       // Flagging the running push means its finally neither sets
                                       // HasResult nor enqueues the action.
                                       if (action.PushTask != null)
                                       {
                                           action.PushTask.Canceled = true;
                                       }

                                       action.PushTask = null;
                                   };

            action.OnUserInput += () =>
                                  {
                                      // A retry is taken only when no push is pending.
                                      // Deactivation, cancellation and HandlePushResult each clear
                                      // PushTask.
                                      if (action.PushTask != null)
                                      {
                                          Debug.Log.Info("Received retry while push is still running?");
                                          return;
                                      }

                                      // StartOtpTask only attaches handlers. The action is then
                                      // marked Processing and sent to the UI so it shows as busy.
                                      StartOtpTask(action);
                                      action.Processing = true;
                                      RequestNewInput(action);
                                  };
            
            action.OnCancel += () =>
                               {
                                   // With no pending push there is nothing to stop, so cancel
                                   // removes the whole request. With a pending push, cancel stops
                                   // only that push and keeps the prompt open with Processing
                                   // false, so the user can retry.
                                   if (action.PushTask == null)
                                   {
                                       Logic.RemoveRequest(action);
                                       return;
                                   }

                                   action.PushTask.Canceled = true;
                                   action.Processing = false;
                                   RequestNewInput(action);
                                   action.PushTask = null;
                               };
        }

        private void HandlePushResult(OtpAction action)
        {
            // Returns without doing anything for a missing, cancelled or unfinished push; only a
            // task that finished without cancellation sets HasResult.
            if (action.PushTask == null || action.PushTask.Canceled || !action.PushTask.HasResult)
            {
                return;
            }

            try
            {
                // Because HasResult is set in the task's finally, the task has already finished
                // when this runs. If ValidateOtp threw, Wait raises an AggregateException wrapping
                // that error.
                action.PushTask.Task.Wait();
                Logic.RemoveRequest(action);
            }
            catch (AggregateException e)
            {
                // An ErrorMessageException is shown on the action and counted as handled. Any
                // other inner exception makes Handle throw a new AggregateException, which skips
                // the rest of this method except the finally.
                e.Handle(ex =>
                         {
                             if (ex is ErrorMessageException errorMessageException)
                             {
                                 action.ErrorMessage = errorMessageException.UiError.IfGlobalOtherwiseLocalError();
                                 action.ExtraErrorMessage = errorMessageException.UiError.ExtraMessage;
                                 action.Processing = false;
                                 RequestNewInput(action);
                                 return true;
                             }

                             return false;
                         });
            }
            finally
            {
                // Clears PushTask on every path, so a later user input can start a new push.
                action.PushTask = null;
            }
        }
    }
}
