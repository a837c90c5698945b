/*
 * Picks actions of a given interface out of a sequence: the first login or view action, or null
 * when there is none, and every user action in input order.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.Ui.Extensions {
    public static class ActionExtensions {
        public static ILoginAction FindFirstLoginAction(this IEnumerable<IAction> actions) {
            foreach (var action in actions) {
                if (action is ILoginAction viewAction) return viewAction;
            }
            return null;
        }
        public static IViewAction FindFirstViewAction(this IEnumerable<IAction> actions) => actions.OfType<IViewAction>().FirstOrDefault();
        /// <summary>
        /// Returns a new list even when nothing matches, so callers get an empty list rather than
        /// null.
        /// </summary>
        public static List<IUserAction> GetUserActions(this IEnumerable<IAction> actions) {
            var userActions = new List<IUserAction>();
            foreach (var action in actions) {
                if (action is IUserAction userAction) userActions.Add(userAction);
            }
            return userActions;
        }
    }
}
