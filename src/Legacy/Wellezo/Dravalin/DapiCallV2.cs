/*
 * Holds one pending dapi call: its method name, argument map, category and response callback, plus
 * retry bookkeeping that starts at a count of zero and a timestamp of zero. Update and CanSendNow
 * are virtual hooks; in the base class Update does nothing and CanSendNow always allows sending.
 */
namespace Legacy.Wellezo.Dravalin
{
		using System;
using System.Collections.Generic;

	public class DapiCallV2 {

		public DapiCallV2(string methodName, Dictionary<string, object> arguments, string category, DapiResponseCallback callback) {
			MethodName = methodName;
			Arguments = arguments;
			Category = category;
			Callback = callback;
			RetryCount = 0;
			NextRetryTimeStamp = 0L;
		}

		public string MethodName { get; protected set; }
		public Dictionary<string, object> Arguments { get; protected set;}
		public DapiResponseCallback Callback { get; protected set;}
		
		public string Category { get; set;}
		public int RetryCount { get; set;}
		public long NextRetryTimeStamp { get; set; }

		public virtual void Update(DapiClientV2 client) {
		}
		
		public virtual bool CanSendNow(DapiClientV2 client) {
			return true;
		}
	}
}
