/*
 * User action that asks for re-authentication through SAML, identified by a name plus the remedy
 * details.
 */
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordSamlAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public string Name { get; }

        /// <summary>
        /// Note the argument order: name comes before message. remedyProperties must not be null.
        /// </summary>
        public EnterPasswordSamlAction(string id, string name, string message, RemedyProperties remedyProperties) :
            base(id, message, remedyProperties.DisplayName)
        {
            Name = name;
            RemedyProperties = remedyProperties;
        }

        public override string Type => "enterPasswordSaml";
    }
}
