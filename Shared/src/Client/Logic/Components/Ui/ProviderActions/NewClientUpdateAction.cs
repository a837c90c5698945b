/*
 * User action announcing a client update. It uses a fixed Id, and ActionCenter keeps at most one
 * of these queued.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class NewClientUpdateAction : UserAction
    {
        private const string FixedId = "new-client-update";

        /// <summary>
        /// State and link are set after construction; the base receives no message or source.
        /// </summary>
        public string UpdateState { get; set; }

        public string UpdateLink { get; set; }

        public bool RedHatSeven { get; set; }

        public override string Type => "clientNewUpdate";

        public NewClientUpdateAction() : base(FixedId, null, null)
        {
        }
    }
}
