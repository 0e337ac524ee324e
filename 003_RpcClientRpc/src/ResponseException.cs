/*
 * Exception for a failed response that holds its numeric code and optional error text, which the
 * main constructor appends to the message. Only the code survives runtime serialization.
 */
namespace RpcClient.Rpc
{
    using System;
    using System.Runtime.Serialization;

    public class ResponseException : Exception
    {
        public int ResponseCode { get; }

        public string CustomErrorTitle { get; set; }

        public string CustomErrorDesc { get; set; }

        public ResponseException()
        {
        }

        public ResponseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps responseErrorMessage as CustomErrorDesc as well as quoting it in the message;
        /// CustomErrorTitle is left for callers to set.
        /// </summary>
        public ResponseException(string message, int responseCode, string responseErrorMessage = null) 
            : base(MakeMessage(message, responseErrorMessage))
        {
            this.ResponseCode = responseCode;
            this.CustomErrorDesc = responseErrorMessage;
        }

        public ResponseException(string message, int responseCode, Exception innerException) 
            : base(message, innerException)
        {
            this.ResponseCode = responseCode;
        }

        protected ResponseException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            // recover our member variables from the stored location
            this.ResponseCode = info.GetInt32("ResponseCode");
        }
        
        /// <summary>
        /// Writes only ResponseCode beside the base data, under the same key the protected
        /// constructor reads, so a deserialized copy has CustomErrorTitle and CustomErrorDesc null.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("ResponseCode", this.ResponseCode);
        }

        /// <summary>
        /// Example: "Login failed" with "expired" gives "Login failed 'expired'"; null or empty
        /// text returns the message unchanged.
        /// </summary>
        private static string MakeMessage(string message, string responseErrorMessage)
        {
            if (string.IsNullOrEmpty(responseErrorMessage))
            {
                return message;
            }

            return message + " '" + responseErrorMessage + "'";
        }
    } 
}
