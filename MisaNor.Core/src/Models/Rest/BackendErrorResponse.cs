/*
 * Holds an error reply from the backend, read by Newtonsoft.Json from the lowercase keys
 * errorcode, errormessage, errorfields and errortrace.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MisaNor.Core.Models.Rest
{
	public class BackendErrorResponse
	{
		[JsonProperty("errorcode")]
		public string ErrorCode { get; set; }

		[JsonProperty("errormessage")]
		public string ErrorMessage { get; set; }

		[JsonProperty("errorfields")]
		public List<string> ErrorFields { get; set; }

		[JsonProperty("errortrace")]
		public List<string> ErrorTrace { get; set; }
	}
}
