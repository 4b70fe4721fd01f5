/*
 * Sorts a finished HTTP request and its parsed container into one of three results; CallbackArgs
 * works the result out once, in its constructor.
 */
using Legacy.Wellezo.Dravalin.LeaderboardsV2Model;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The answers of the messaging service, read as its response container.
	/// </summary>
	public static class LeaderboardsV2
	{
		public enum ResultCode
		{
			Success,
			MethodFail,
			NetworkFail,
		}

		public delegate void Callback<T>(CallbackArgs<T> args) where T : ILoadJson, new();

		public class CallbackArgs<T> where T : ILoadJson, new()
		{
			public CallbackArgs(HTTP.Request request, ResponseContainer<T> rc)
			{
				HttpRequest = request;
				ResponseContainer = rc;
				// With no response the result is NetworkFail, whatever rc holds. A response with a
				// null container, or with a status other than "0", gives MethodFail, even when the
				// HTTP status was a success.
				Result = request.response == null ? ResultCode.NetworkFail
					: (rc != null && rc.StatusCode == "0") ? ResultCode.Success : ResultCode.MethodFail;
			}

			public HTTP.Request HttpRequest { get; private set; }
			public ResultCode Result { get; private set; }
			public ResponseContainer<T> ResponseContainer { get; private set; }

			public override string ToString()
			{
				// Gives the raw body text, for logging.
				return HttpRequest.response == null ? "(no response)" : HttpRequest.response.Text;
			}
		}
	}
}
