using System.Collections.Generic;
using System.Linq;


namespace Legacy.Wellezo.Dravalin
{
	public static class WellezoConversationManager
	{		
		/// <summary>
		/// Only the language part before the first underscore is checked against this list when
		/// choosing profanity filter locales; any other value makes the message request filter with
		/// "all".
		/// </summary>
		public static string[] validLocales = new string[]{"ar", "da", "de", "en", "es", "fr", "id", "it", "ja", "ko", "ms", "nl", "no", "pl", "pt", "ru", "sv", "th", "tr", "zh"};
		/// <summary>
		/// Exactly one of the two arguments is non-null: data on success, errorMessage on failure.
		/// </summary>
		public delegate void WellezoConversationCallback(Dictionary<string,object> data, string errorMessage);
		/// <summary>
		///  Common DAPI call function with error handling
		/// </summary>
		/// <param name="method"> string param for which call will be made to DAPI </param>
		/// <param name="arguments"> Dictionary with arguments.missed or wrong arguments will case DAPI call to fail</param>
		/// <param name="callback"> Currently a callback is called with response sent back to us by DAPI</param>
		private static void CommonDapiCall(string method, Dictionary<string,object> arguments, WellezoConversationCallback callback)
		{			
			// The request is sent immediately rather than queued, so every conversation call in
			// this class bypasses any batching the client does.
			DapiClientV2.Singleton.CallImmediate(method, arguments, (response) => {
					
					// On error the callback gets a null dictionary, so callers must check
					// errorMessage before touching data.
					if(response.Error) {
						if(callback != null) {
							callback(null, response.ErrorMessage);
						}
					} else {
						// This is a direct cast, so a response whose Data is not a string-keyed
						// dictionary throws here inside the response handler instead of reaching
						// the callback as an error.
						Dictionary<string, object> resultDictionary = (Dictionary<string,object>) (response.Data);
						// A null callback makes the call fire-and-forget; the response is still
						// cast and then discarded.
						if(callback != null) {
							callback(resultDictionary, null);
						}
					}
			});
		
		}
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="meta">Meta data defined in the meta table.</param>
		/// <param name="subscribers"> A list of Wellezo IDs or conversation IDs to subscribe and initialize the clock. The Wellezo IDs or conversation IDs being subscribed do not have to exist, they will be created with the call.</param>
		/// <param name="accessType"> The options are: public or private.</param>
		/// <param name="filterAttributes"> If the conversation exist and this call is asking for conversation/messages then this field specifies a list of metadata attributes the caller wants to filter to.</param>
		/// <param name="filterZids">If the conversation exist and this call is asking for conversation/messages then this field specicies a list of Wellezo IDs the caller to filter the message to.</param>
		/// <param name="begin">If the conversation exist then this field will use the begin date as a filter and return all the messages after the given begin date.</param>
		/// <param name="end">If the conversation exist then this field will use the end date as a filter and return all the messages before or equal to the given end date.</param>
		/// <param name="limit">If the conversation exist then this field will limit the number of messages returned.</param>
		/// <param name="version">Optional variable. If no value is passed then latest conversation api wil be used.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void Join(
			string conversationId,
			string zid,
			Dictionary<string,object> meta,
			List<string> subscribers,
			string accessType,
			List<string> filterAttributes,
			List<string> filterZids,
			string begin,
			string end,
			string limit,
			string version,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
		{
			// The nested filters, range and debug dictionaries are built up front but attached
			// only when one of their fields is set, so an unused group is never sent as an empty
			// object.
			Dictionary<string,object> payload =  new Dictionary<string, object>();			
			Dictionary<string,object> filters =  new Dictionary<string, object>();
			Dictionary<string,object> range =  new Dictionary<string, object>();
			Dictionary<string,object> debug =  new Dictionary<string, object>();
			
			// The id is always sent, even when null; only the optional fields below are left out
			// when empty.
			payload["id"] = conversationId;			
			if (!string.IsNullOrEmpty(zid)) {
				// Add throws if the key already exists; it is safe here only because "zid" is set
				// nowhere else in this payload.
				payload.Add("zid", zid);
			}			
			if (meta != null)
			{   
				payload["meta"] = meta;
			}		
			if (subscribers != null)
			{
				payload["subscribers"] = subscribers;
			}	
			if (!string.IsNullOrEmpty(accessType)) {
				payload["accessType"] = accessType;
			}	
			if (filterAttributes != null)
			{
				// Each filter branch reattaches the same shared dictionary, so setting it again is
				// harmless and any subset of filters ends up under one "filters" key.
				payload["filters"] = filters;
				filters["attrs"] = filterAttributes;
			}	
			if (filterZids != null)
			{
				payload["filters"] = filters;
				filters["zids"] = filterZids;
			}
			if (!string.IsNullOrEmpty(begin))
			{
				payload["filters"] = filters;
				// begin, end and limit all share one "range" object; with begin "a" and limit "10"
				// the request carries filters.range = {begin: "a", limit: "10"}.
				filters["range"] = range;
				range["begin"] = begin;
			}
			if (!string.IsNullOrEmpty(end))
			{
				payload["filters"] = filters;
				filters["range"] = range;
				range["end"] = end;
			}
			if (!string.IsNullOrEmpty(limit))
			{
				payload["filters"] = filters;
				filters["range"] = range;
				// The limit goes out as a string, not a number, because it is passed through
				// unchanged.
				range["limit"] = limit;
			}
			if (!string.IsNullOrEmpty(version)) {
				payload.Add("version", version);
			}
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				// Both timing values share one "debug" object, which is attached only if at least
				// one of them is non-empty.
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			// The callback receives the backend's response dictionary unchanged; this class does
			// not interpret it.
			CommonDapiCall("Conversation.join", payload, callback);
		}
		
		
		/// <summary>
		/// Creates a new conversastion with the given conversation id and meta data.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="meta">Meta data defined in the meta table.</param>
		/// <param name="subscribers"> A list of Wellezo IDs or conversation IDs to subscribe and initialize the clock. The Wellezo IDs or conversation IDs being subscribed do not have to exist, they will be created with the call.</param>
		/// <param name="accessType"> The options are: public or private.</param>
		/// <param name="permissions"> It is a list of permissions tthat grant access to this conversation based on some attribute on the player. All requesterIDs should be formatted by attribute:value.</param>
		/// <param name="version">Optional variable. If no value is passed then latest conversation api wil be used.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void Create(
			string conversationId,
			string zid,
			Dictionary<string,object> meta,
			List<string> subscribers,
			string accessType,
			List<string> permissions,
			string version,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
			
		{
				
			// Unlike Join, Create has no filter or range options; it sends only identity,
			// membership, access and permission fields.
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			Dictionary<string,object> debug =  new Dictionary<string, object>();		

			payload["id"] = conversationId;
			
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}
			
			if (meta != null)
			{   
				payload["meta"] = meta;
			}
			
			if (subscribers != null)
			{
				payload["subscribers"] = subscribers;
			}
			
			if (!string.IsNullOrEmpty(accessType))
			{
				payload["accessType"] = accessType;
			}
			
			if (permissions != null)
			{
				// A non-null but empty permissions list is still sent, while a null list leaves
				// the key out.
				payload["permissions"] = permissions;
			}
			
			if (!string.IsNullOrEmpty(version)) {
				payload["version"] = version;
			}
			
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			CommonDapiCall("Conversation.create", payload, callback);
		}
		
		
		/// <summary>
		/// Gets the conversation and optionally the messages the user has access to.
		/// </summary>
		/// <param name="conversationIds">A list of conversation IDs.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="filterAttributes"> If the conversation exist and this call is asking for conversation/messages then this field specifies a list of metadata attributes the caller wants to filter to.</param>
		/// <param name="filterZids">If the conversation exist and this call is asking for conversation/messages then this field specicies a list of Wellezo IDs the caller to filter the message to.</param>
		/// <param name="begin">If the conversation exist then this field will use the begin date as a filter and return all the messages after the given begin date.</param>
		/// <param name="end">If the conversation exist then this field will use the end date as a filter and return all the messages before or equal to the given end date.</param>
		/// <param name="limit">If the conversation exist then this field will limit the number of messages returned.</param>
		/// <param name="version">Optional variable. If no value is passed then latest conversation api wil be used.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void GetConversation(
			List<string> conversationIds,
			string zid,
			List<string> filterAttributes,
			List<string> filterZids,
			string begin,
			string end,
			string limit,
			string version,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
			
		{
			
			Dictionary<string,object> payload = new Dictionary<string, object>();
			Dictionary<string,object> filters =  new Dictionary<string, object>();
			Dictionary<string,object> range =  new Dictionary<string, object>();
			Dictionary<string,object> debug =  new Dictionary<string, object>();
								
			// Unlike the single-conversation calls, this sends a list under "ids"; a null list is
			// still sent as the value.
			payload["ids"] = conversationIds;				
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}			
			if (filterAttributes != null)
			{
				payload["filters"] = filters;
				filters["attrs"] = filterAttributes;
			}	
			if (filterZids != null)
			{
				payload["filters"] = filters;
				filters["zids"] = filterZids;
			}
			if (!string.IsNullOrEmpty(begin))
			{
				payload["filters"] = filters;
				filters["range"] = range;
				range["begin"] = begin;
			}
			if (!string.IsNullOrEmpty(end))
			{
				payload["filters"] = filters;
				filters["range"] = range;
				range["end"] = end;
			}
			if (!string.IsNullOrEmpty(limit))
			{
				payload["filters"] = filters;
				filters["range"] = range;
				range["limit"] = limit;
			}
			if (!string.IsNullOrEmpty(version)) {
				payload["version"] = version;
			}
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			CommonDapiCall("Conversation.get", payload, callback);
		}
						
		
		/// <summary>
		///  Remove the conversation the player wants to.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="version">Optional variable. If no value is passed then latest conversation api wil be used.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void RemoveConversation(
			string conversationId,
			string zid,
			string version,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
						
		{
				
			Dictionary<string,object> payload = new Dictionary<string, object>();	
			Dictionary<string,object> debug =  new Dictionary<string, object>();
			
			// Add is used on a fresh dictionary, so it cannot collide with an existing key here.
			payload.Add("id",conversationId);
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}
			
			if (!string.IsNullOrEmpty(version)) {
				payload.Add("version",version);
			}
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			CommonDapiCall("Conversation.remove", payload, callback);	
		}
		
		/// <summary>
		/// Subscribes to the conversation (clock updates) without actually joining (gatting conversation details.)
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="version">Optional variable. If no value is passed then latest conversation api wil be used.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void Subscribe(
			string conversationId,
			string zid,
			string version,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
						
		{
				
			// Subscribe and Unsubscribe build identical payloads and differ only in the method
			// name sent.
			Dictionary<string,object> payload =  new Dictionary<string, object>();			
			Dictionary<string,object> debug =  new Dictionary<string, object>();
			
			payload["id"] = conversationId;	
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}		
			if (!string.IsNullOrEmpty(version)) {
				payload.Add("version",version);
			}
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			CommonDapiCall("Conversation.subscribe", payload, callback);
		}
		
		
		/// <summary>
		/// Unsubscribe of the conversation (clock updates.)
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="version">Optional variable. If no value is passed then latest conversation api wil be used.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void Unsubscribe(
			string conversationId,
			string zid,
			string version,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
						
		{	
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			Dictionary<string,object> debug =  new Dictionary<string, object>();
			
			payload["id"] = conversationId;
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}
			if (!string.IsNullOrEmpty(version)) {
				payload.Add("version",version);
				
			}
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			CommonDapiCall("Conversation.unsubscribe", payload, callback);		
		}
				
		
		/// <summary>
		/// Add a plain text message to a conversation.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="message">Any plain text string up to 300 characters, no new lines are allowed. This will be sanitized and cleaned before things are stored.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="meta">Meta data defined in the meta table.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="useProfanityFiltering">Specifies if profanity filtering should be used for the message.</param>		
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void AddMessageToConversation(
			string conversationId,
			string message,
			string zid,
			string meta,
			string apiTimeMS,
			string networkCallTimeMS,
			bool useProfanityFiltering,
			WellezoConversationCallback callback
			)
						
		{
				
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			Dictionary<string,object> debug =  new Dictionary<string, object>();
						
			payload["id"] = conversationId;
			// The text is sent as given; it is not trimmed or length-checked here.
			payload["text"] = message;			
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}						
			// Here meta is a string, not a dictionary as in Join and Create, and an empty string
			// is left out.
			if (!string.IsNullOrEmpty(meta))
			{
				payload["meta"] = meta;
			}	
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			// The locale is read only when filtering is requested, so ZLocManager.Instance is not
			// touched otherwise.
			if(useProfanityFiltering) //pass only if profanity filtering is to be applied
			{
				string localeStr = ZLocManager.Instance.Locale;
				// RemoveEmptyEntries drops empty pieces: "pt_BR" gives "pt", "_en" gives "en", and
				// "" gives an empty array that falls back to "all".
				string[] localeSplitArray = localeStr.Split(new string[]{"_"}, System.StringSplitOptions.RemoveEmptyEntries);
				//Pass supplied locale to the DAPI as-is if it is one of the supported locales or pass "all" by default
				if(localeSplitArray.Length>=1 && validLocales.Contains(localeSplitArray[0]))
				{
					// The value is a single locale string even though the key name is plural.
					payload["profanityFilterLocales"]=localeSplitArray[0];
				}
				else
				{
					payload["profanityFilterLocales"]="all";
				}
			}
			
			CommonDapiCall("Conversation.message", payload, callback);
		}
		
		
		/// <summary>
		/// Edits the meta field to a message.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="messageId">The id of the message.</param>
		/// <param name="meta">Meta data defined in the meta table.</param>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="apiTimeMS">Optional and only used for debugging. The time in milliseconds it took to perform actions within the API.</param>
		/// <param name="networkCallTimeMS">Optional and only used for debugging. The time in milliseconds it took to do the network call.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void EditMessageMetaField(
			string conversationId,
			string messageId,
			string meta,
			string zid,
			string apiTimeMS,
            string networkCallTimeMS,
			WellezoConversationCallback callback
			)
						
		{	
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			Dictionary<string,object> debug =  new Dictionary<string, object>();
			
			payload["id"] = conversationId;
			// The key spelling "messageID" differs from the "id" used for the conversation and is
			// shared by every message-level call below.
			payload["messageID"] = messageId;
			// meta is always sent here, even when null or empty, unlike AddMessageToConversation,
			// which leaves it out.
			payload["meta"] = meta;
			
			if (!string.IsNullOrEmpty(zid)) {
				payload["zid"] = zid;
			}	
			if (!string.IsNullOrEmpty(apiTimeMS))
			{
				payload["debug"] = debug;
				debug["apiTimeMS"] = apiTimeMS;
			}
			if (!string.IsNullOrEmpty(networkCallTimeMS))
			{
				payload["debug"] = debug;
				debug["networkCallTimeMS"] = networkCallTimeMS;
			}
			
			CommonDapiCall("Conversation.editMessage", payload, callback);
			
		}
		
		
		/// <summary>
		/// Marks the message as read.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="messageId">The id of the message.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void MarkRead(string conversationId,
		                                    string messageId,
		                                    WellezoConversationCallback callback)
		{
			
			// This call has no zid, version or debug options.
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			
			payload["id"] = conversationId;
			payload["messageID"] = messageId;						
			
			CommonDapiCall("Conversation.markRead", payload, callback);
		}
		
		/// <summary>
		/// Get a list of conversations that the player has subscribed to.
		/// </summary>
		/// <param name="zid">The Wellezo Id of the player that is joining this conversation. This is an optional field and will default to the zid of the player making the request if not specified.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void GetSubscribedConversations(string zid, 
		                                              WellezoConversationCallback callback)
		{
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			
			// zid is sent even when null or empty; this call does not leave it out the way the
			// others do.
			payload["zid"] = zid;
			
			CommonDapiCall("Conversation.getSubscribedConversations", payload, callback);
		}
		
		
		/// <summary>
		/// Deletes a message by message id in a conversation. Both game admins as well as message owners are allowed to call this dapi.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="message">The id of the message.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void RemoveMessage(string conversationId,
		                                 string message,
		                                 WellezoConversationCallback callback)
		{
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			
			payload["id"] = conversationId;
			payload["messageID"] = message;						
			
			CommonDapiCall("Conversation.removeMessage", payload, callback);
		}
		
		/// <summary>
		/// MUTE a user's messages (it pulls all messages they have posted and tombstones it indefinitely to all users.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="offensiveZid">Reference to an object.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void HideUser(string conversationId,
		                            string offensiveZid,
		                            WellezoConversationCallback callback)
		{
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();						
			
			payload["id"] = conversationId;
			// A single zid string is sent under the plural key "offensiveZIDs"; no list is built.
			payload["offensiveZIDs"] = offensiveZid;
			
			CommonDapiCall("Conversation.hideUsers", payload, callback);
		}
		
		/// <summary>
		/// Un-MUTE a user's messages (it pulls all the messages submitted after the user was muted and enables user's message visibility.)
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="offensiveZid">Reference to an object.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void ShowUser(string conversationId,
		                            string offensiveZid,
		                            WellezoConversationCallback callback)
		{
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			
			payload["id"] = conversationId;
			payload["offensiveZIDs"] = offensiveZid;
			
			CommonDapiCall("Conversation.showUsers", payload, callback);
		}
		
		/// <summary>
		/// When a player decides to report a user, the first code creates a log and immediately hides the user's messages.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="offensiveZid">offensiveZid The zid of a player who posted a conversation and this callback will check if that player is muted or not.</param>
		/// <param name="reason">The reason the player is reporting the user with. The reason will be recorded in the report log.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void ReportUser(string conversationId,
		                              string offensiveZid,
		                              string reason,
		                              WellezoConversationCallback callback)
		{
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			// Every user report is sent with the single category code 0; callers cannot choose a
			// category.
			List<object> codes = new List<object>(0);
			codes.Add(0);
			
			payload["id"] = conversationId;
			payload["offensiveZIDs"] = offensiveZid;
			payload["categoryCodes"] = codes;
			// An empty reason is still sent; only null leaves the key out.
			if (reason != null)
			{
				payload["reason"] = reason;
			}		
			
			CommonDapiCall("Conversation.reportUsers", payload, callback);
		}
		
		/// <summary>
		/// When a player decides to repost a message, only create a report.
		/// </summary>
		/// <param name="conversationId">The id of the conversation.</param>
		/// <param name="messageId">The id of the message.</param>
		/// <param name="reason">The reason the player is reporting the user with. The reason will be recorded in the report log.</param>
		/// <param name="callback">The function to be called upon completion of the request. Signature is Dictionary, string</param>
		public static void ReportMessage(string conversationId,
		                                 string messageId,
		                                 string reason,
		                                 WellezoConversationCallback callback)
		{
			
			Dictionary<string,object> payload =  new Dictionary<string, object>();
			// Message reports use the same fixed category code 0 as user reports.
			List<object> codes = new List<object>(0);
			codes.Add(0);
			
			payload["id"] = conversationId;
			payload["messageID"] = messageId;
			payload["categoryCodes"] = codes;
			if (reason != null)
			{
				payload["reason"] = reason;
			}		
			
			CommonDapiCall("Conversation.reportMessage", payload, callback);
		}
	}
	
	
}
