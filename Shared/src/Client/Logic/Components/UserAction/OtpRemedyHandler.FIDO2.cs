/*
 * Runs FIDO2 security-key verification for an OTP action on a background task. StartFIDO2OtpTask
 * attaches three handlers to the action. Activation starts a loop that calls the FIDO2 register or
 * authenticate operation until it gets a signed result. Deactivation and cancellation flag the
 * running loop through its shared Canceled field. Each failure is shown by setting ErrorMessage
 * and Processing on the action and calling RequestNewInput, and then the loop tries again; a
 * signed result goes to Logic.ValidateOtp and, if that returns, success feedback is shown.
 */
using System;
using System.Threading;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// FIDO2-specific implementation for remedies
    /// </summary>
    public partial class OtpRemedyHandler : UserActionLifeCycleHandler
    {
        /// <summary>
        /// Only attaches handlers; no FIDO2 call happens until the action is activated. The same
        /// fido2Request, with its challenge and registration flag, is reused for every attempt of
        /// the loop.
        /// </summary>
        internal void StartFIDO2OtpTask(OtpAction action, FIDO2Otp fido2Request)
        {
            action.OnActivate += () =>
                                 {
                                     Debug.Log.Info("Activate FIDO2 remedy.");

                                     // A non-null FIDO2Task means a loop was started and has not
                                     // yet been cleared, so a second activation is ignored instead
                                     // of starting a parallel loop on the same key.
                                     if (action.FIDO2Task != null)
                                     {
                                         Debug.Log.Warn("Potential logic bug: Attempt to activate FIDO2 remedy twice.");
                                         return;
                                     }

                                     var fido2Task = new FIDO2OtpTask();
                                     // Task.Run moves the key interaction off the caller's thread.
                                     // Nothing in these handlers waits on the returned task, so an
                                     // exception other than ErrorMessageException stays inside it.
                                     fido2Task.Task = System.Threading.Tasks.Task.Run(async () =>
                                                                                      {
                                                                                          try
                                                                                          {
                                                                                              string signedResult = null;
                                                                                              var lastErrorCode = FIDO2.FIDO2ErrorCode.NO_ERROR;
                                                                                              // Canceled is read before each attempt, so a flag
                                                                                              // set by OnDeactivate or OnCancel ends the loop at
                                                                                              // the next pass.
                                                                                              while (!fido2Task.Canceled)
                                                                                              {
                                                                                                  FIDO2.FIDO2Error error;
                                                                                                  // Registration and authentication both return a
                                                                                                  // signed string plus an error, so the rest of the
                                                                                                  // loop treats them alike.
                                                                                                  if (fido2Request.IsRegistrationFlow)
                                                                                                  {
                                                                                                      var result = await Logic.FIDO2Communication.Register(fido2Request.Challenge);
                                                                                                      signedResult = result.Result;
                                                                                                      error = result.ErrorCode;
                                                                                                  }
                                                                                                  else
                                                                                                  {
                                                                                                      var result = await Logic.FIDO2Communication.Authenticate(fido2Request.Challenge);
                                                                                                      signedResult = result.Result;
                                                                                                      error = result.ErrorCode;
                                                                                                  }
                                                                                                  
                                                                                                  // The await lasts as long as the user takes at the
                                                                                                  // key. If the action was deactivated or cancelled
                                                                                                  // meanwhile, the result is dropped and nothing is
                                                                                                  // validated or shown.
                                                                                                  if (fido2Task.Canceled)
                                                                                                  {
                                                                                                      return;
                                                                                                  }

                                                                                                  // Success needs both a non-empty signed string and
                                                                                                  // error code 0; a string with a non-zero code still
                                                                                                  // counts as a failure.
                                                                                                  if (!string.IsNullOrEmpty(signedResult) && error.error_code == 0)
                                                                                                  {
                                                                                                      break;
                                                                                                  }

                                                                                                  // A repeat of the previous error code waits half a
                                                                                                  // second and retries without logging or touching the
                                                                                                  // UI. Example: two reads in a row report the same
                                                                                                  // code; only the first sets a message and calls
                                                                                                  // RequestNewInput, and the second just sleeps and
                                                                                                  // loops. Because lastErrorCode starts as NO_ERROR, a
                                                                                                  // first attempt that returns that code with no
                                                                                                  // result is also retried quietly.
                                                                                                  if (lastErrorCode == error.error_code)
                                                                                                  {
                                                                                                      Thread.Sleep(500);
                                                                                                      continue;
                                                                                                  }

                                                                                                  lastErrorCode = error.error_code;
                                                                                                  Debug.Log.Error($"Error while using FIDO2 devices. Error code: {error.error_code}");
                                                                                                  
                                                                                                  // Maps the error to what the user sees. An incorrect
                                                                                                  // key gets its own message, a retryable error shows
                                                                                                  // the action as busy with no message, and any other
                                                                                                  // code falls back to the internal-error text.
                                                                                                  ErrorMessage errorMessage = null;
                                                                                                  var processing = false;

                                                                                                  if (error.IsInvalidKey())
                                                                                                  {
                                                                                                      errorMessage = new ErrorMessage(DisplayMessages.FIDO2IncorrectKeyError);
                                                                                                  }
                                                                                                  else if (error.IsUnlockError())
                                                                                                  {
                                                                                                      // An unlock error is the one case that stops the
                                                                                                      // loop. The exception skips the rest of the loop and
                                                                                                      // lands in the catch below, which flags the task as
                                                                                                      // cancelled and shows the message.
                                                                                                      throw new ErrorMessageException(DisplayMessages.FIDO2UnlockKeyError, false);
                                                                                                  }
                                                                                                  else if (error.ShouldRetry())
                                                                                                  {
                                                                                                      // No message is set on this path, so any earlier
                                                                                                      // error text is cleared while the next attempt runs.
                                                                                                      processing = true;
                                                                                                  }
                                                                                                  else
                                                                                                  {
                                                                                                      Debug.Log.Error($"Error while using FIDO2 devices. Error code: {error.error_code}");
                                                                                                      errorMessage = new ErrorMessage(DisplayMessages.InternalError);
                                                                                                  }

                                                                                                  // Both fields are overwritten on every failure, so a
                                                                                                  // message from an earlier code is replaced.
                                                                                                  // RequestNewInput then sends the action and its
                                                                                                  // Processing flag to the UI before the loop tries
                                                                                                  // again.
                                                                                                  action.ErrorMessage = errorMessage;
                                                                                                  action.Processing = processing;
                                                                                                  RequestNewInput(action);
                                                                                              }

                                                                                              // After the break above, signedResult holds the
                                                                                              // key's signed response, which is sent to validation
                                                                                              // as the OTP value.
                                                                                              if (signedResult != null)
                                                                                              {
                                                                                                  var otpRequest = new OtpRequestInformation(action.RemedyProperties,
                                                                                                                                             signedResult,
                                                                                                                                             null,
                                                                                                                                             action.Timeout,
                                                                                                                                             false, 
                                                                                                                                             true,
                                                                                                                                             action.SendPassword);
                                                                                                  // Canceled is passed by ref, so ValidateOtp reads
                                                                                                  // the live field and can see a later deactivation or
                                                                                                  // cancel. If validation throws an
                                                                                                  // ErrorMessageException, the catch below handles it
                                                                                                  // and ShowSuccessfulFeedback is skipped.
                                                                                                  Logic.ValidateOtp(otpRequest, ref fido2Task.Canceled);
                                                                                                  ShowSuccessfulFeedback(action);
                                                                                              }
                                                                                          }
                                                                                          catch (ErrorMessageException up)
                                                                                          {
                                                                                              // Setting Canceled stops any further loop work and
                                                                                              // makes the finally block leave FIDO2Task set. The
                                                                                              // action then shows the message with Processing
                                                                                              // false, and the guard above refuses a new
                                                                                              // activation until OnDeactivate or OnCancel clears
                                                                                              // the field.
                                                                                              fido2Task.Canceled = true;
                                                                                              action.ErrorMessage = new ErrorMessage(up.Message);
                                                                                              action.Processing = false;
                                                                                              RequestNewInput(action);
                                                                                          }
                                                                                          finally
                                                                                          {
                                                                                              // Only a run that ended on its own clears FIDO2Task,
                                                                                              // so a later activation can start fresh. A cancelled
                                                                                              // run leaves the field alone, because the handler
                                                                                              // that cancelled it has already cleared it.
                                                                                              if (!fido2Task.Canceled)
                                                                                              {
                                                                                                  action.FIDO2Task = null;
                                                                                              }
                                                                                          }
                                                                                      });
                                     // Stored once the task has started, so that OnDeactivate and
                                     // OnCancel can reach its Canceled flag and the
                                     // double-activation guard sees it.
                                     action.FIDO2Task = fido2Task;
                                 };

            action.OnDeactivate += () =>
                                   {
                                       Debug.Log.Info("Deactivate FIDO2 remedy.");
                                       // Deactivation only flags the loop and does not wait for
                                       // it. A Register or Authenticate call already in progress
                                       // finishes, and the check after the await drops its result.
                                       if (action.FIDO2Task != null)
                                       {
                                           action.FIDO2Task.Canceled = true;
                                       }

                                       action.FIDO2Task = null;
                                   };

            // ResetEvents drops only cancel and user-input handlers, so OnActivate and OnDeactivate
            // above stay attached and the cancel handler below replaces any earlier one.
            action.ResetEvents();
            // Cancel flags the loop like deactivation and also removes the request from Logic, so
            // the prompt goes away instead of waiting for another activation.
            action.OnCancel += () =>
                               {
                                   Debug.Log.Info("Cancelling FIDO2 remedy.");
                                   if (action.FIDO2Task != null)
                                   {
                                       action.FIDO2Task.Canceled = true;
                                   }

                                   action.FIDO2Task = null;
                                   Logic.RemoveRequest(action);
                               };
        }
    }
}
