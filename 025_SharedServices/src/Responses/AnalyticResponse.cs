/*
 * Base shape for analytic service responses: success means status Ok, Succeeded stays out of JSON,
 * and Logs starts non-null.
 */
using Newtonsoft.Json;

namespace Shared.Services.Responses
{
	public abstract class AnalyticResponse
	{
		public virtual string Host { get; set; }
		public virtual DasStatus Status { get; set; }
		
		[JsonProperty("error_message")]
		public virtual string ErrorMessage { get; set; }
		
		[JsonIgnore]
		public virtual bool Succeeded => Status == DasStatus.Ok;
		
		public virtual ResponseLog Logs { get; set; } = new ResponseLog();
	}
}
