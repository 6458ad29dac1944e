/*
 * Syslog server get and set DTOs declared without DataContract, so serializers include all their
 * public properties. Each request implements both IReturn<T> and the non-generic IReturn. The two
 * requests share one route and are told apart by GET versus POST.
 */
using Extio3.Types;
using ServiceStack.DataAnnotations;
using ServiceStack;

namespace Extio3.WebServiceModel
{
	#region Syslog

	[Route( "/api/command/syslog/server", "GET" )]
	public class GetSyslogServerSettingsRequest : IReturn<GetSyslogServerSettingsResponse>, IReturn {
	}

	public class GetSyslogServerSettingsResponse
	{
		public Result Result { get; set; }
		public SyslogServerSettings Settings { get; set; }
    }

	[Route( "/api/command/syslog/server", "POST" )]
	public class SetSyslogServerSettingsRequest : IReturn<SetSyslogServerSettingsResponse>, IReturn
	{
		public SyslogServerSettings Settings { get; set; }
	}

	public class SetSyslogServerSettingsResponse
	{
		public Result Result { get; set; }
	}

	#endregion
}
