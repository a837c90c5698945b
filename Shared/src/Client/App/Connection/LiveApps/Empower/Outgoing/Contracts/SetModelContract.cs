/*
 * Top-level model message that names a view and carries view data plus app settings and session
 * details. ViewData is typed as object, so it can carry any payload object.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class SetModelContract
	{

		[DataMember(Name = "view")]
		public string View;
		[DataMember(Name = "viewData")]
		public object ViewData;
		[DataMember(Name = "appSettings")]
		public AppSettingsDataContract AppSettings;
		[DataMember(Name = "sessionDetails")]
		public SessionDetailsContract SessionDetails;
	}


}
