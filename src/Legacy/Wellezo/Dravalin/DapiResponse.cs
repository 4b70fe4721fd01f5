/*
 * Wraps the outcome of one request as a value that holds either a success with a data payload or
 * an error with a message, a type and optional error data. One constructor builds an error
 * directly. The other sorts a parsed response dictionary into one of the two shapes, and Error
 * tells which shape the other properties hold.
 */
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
    /// <summary>
    /// Holds the result of a single request to DAPI.
    /// </summary>
    public struct DapiResponse
    {
        /// <summary>
        /// Always marks the response as an error, whatever is passed as data.
        /// </summary>
        public DapiResponse(string errMsg, string errType, object data)
        {
            this.error = true;

            this.errorMessage = errMsg;
            this.errorType = errType;
            this.data = data;
        }

        public DapiResponse(Dictionary<string, object> resp)
        {
            // A response counts as an error if it has an "error" key or lacks a "data" key. For
            // example, {"data": 5} gives a success with Data 5, while {"data": 5, "error": {...}}
            // is still an error because the error key wins.
            if (resp.ContainsKey("error") || !resp.ContainsKey("data"))
            {
                this.error = true;
                Dictionary<string, object> err = new Dictionary<string, object>();

                if (resp.ContainsKey("error") && resp["error"] is Dictionary<string, object>)
                {
                    err = (Dictionary<string, object>)resp["error"];
                    this.errorMessage = WellezoUtil.GetOrDefault(err, "message", "Unknown error");
                    this.errorType = WellezoUtil.GetOrDefault(err, "type", "unknown");

                    if (err.ContainsKey("data") && err["data"] is Dictionary<string, object>)
                    {
                        this.data = (Dictionary<string, object>)err["data"];
                    }
                    else if (err.ContainsKey("data") && err["data"] is string)
                    {
                        this.data = ZMiniJSON.Json.Deserialize((err["data"] as string));
                    }
                    else
                    {
                        this.data = null;
                    }
                }
                else
                {
                    // Reached when the "error" key is missing or its value is not a dictionary,
                    // including a response that has neither key.
                    this.errorMessage = "No error hash given!";
                    this.errorType = "noErrorHashGiven";
                    this.data = null;
                }
            }
            else
            {
                this.error = false;
                this.errorMessage = null;
                this.errorType = null;
                // Success depends only on the key being present, so Data is null when the "data"
                // entry itself is null.
                this.data = resp["data"];
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
        }

        public string ErrorType
        {
            get
            {
                return errorType;
            }
        }

        public bool Error
        {
            get
            {
                return error;
            }
        }

        public object Data
        {
            get
            {
                return data;
            }
        }

        private bool error;
        private string errorMessage;
        private string errorType;
        private object data;
    }
}
