/*
 * Builds a member record from a JSON reply by copying a fixed set of top-level keys into string
 * properties, passing each value through getDecode. The raw reply text is kept unchanged in
 * jsonString. A key that is absent leaves its property null, and the parameterless constructor
 * leaves every property null.
 */
using System.Text;

namespace TelviDex
{
    public partial class MemberModel
    {
        public MemberModel()
        {
        }

        /// <summary>
        /// JObject.Parse throws if the text is not valid JSON or its root is not an object, so a
        /// bad reply fails the whole construction. Each value is read with ToString, which gives a
        /// string value without quotes and a nested object or array as its JSON text.
        /// </summary>
        public MemberModel(string jsonString)
        {
            this.jsonString = jsonString;

            var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(jsonString);

            if (jsonObject["resultCode"] != null)
            {
                resultCode = getDecode(jsonObject["resultCode"].ToString());
            }

            if (jsonObject["resultMessage"] != null)
            {
                resultMessage = getDecode(jsonObject["resultMessage"].ToString());
            }

            if (jsonObject["startDate"] != null)
            {
                startDate = getDecode(jsonObject["startDate"].ToString());
            }

            if (jsonObject["endDate"] != null)
            {
                endDate = getDecode(jsonObject["endDate"].ToString());
            }

            if (jsonObject["approveYn"] != null)
            {
                approveYn = getDecode(jsonObject["approveYn"].ToString());
            }

            if (jsonObject["userTypeCd"] != null)
            {
                userTypeCd = getDecode(jsonObject["userTypeCd"].ToString());
            }

            if (jsonObject["userTypeName"] != null)
            {
                userTypeName = getDecode(jsonObject["userTypeName"].ToString());
            }

            if (jsonObject["approveKey"] != null)
            {
                approveKey = getDecode(jsonObject["approveKey"].ToString());
            }

            if (jsonObject["systemKey"] != null)
            {
                systemKey = getDecode(jsonObject["systemKey"].ToString());
            }

            if (jsonObject["programId"] != null)
            {
                programId = getDecode(jsonObject["programId"].ToString());
            }

            if (jsonObject["marketUserId"] != null)
            {
                marketUserId = getDecode(jsonObject["marketUserId"].ToString());
            }

            if (jsonObject["channelCode"] != null)
            {
                channelCode = getDecode(jsonObject["channelCode"].ToString());
            }

            if (jsonObject["remainDays"] != null)
            {
                remainDays = getDecode(jsonObject["remainDays"].ToString());
            }

            if (jsonObject["approveYnName"] != null)
            {
                approveYnName = getDecode(jsonObject["approveYnName"].ToString());
            }

            if (jsonObject["approveDesc"] != null)
            {
                approveDesc = getDecode(jsonObject["approveDesc"].ToString());
            }

            if (jsonObject["validYn"] != null)
            {
                validYn = getDecode(jsonObject["validYn"].ToString());
            }
        }

        /// <summary>
        /// Encodes the text to UTF-8 bytes and decodes them back. For ordinary text the result
        /// equals the input, while an unpaired surrogate comes back as the replacement character. A
        /// null input throws, but the constructor only passes ToString results.
        /// </summary>
        public string getDecode(string inputValue)
        {
            byte[] data = Encoding.UTF8.GetBytes(inputValue);
            return Encoding.UTF8.GetString(data);
        }

        public string jsonString { get; set; }
        public string resultCode { get; set; }
        public string resultMessage { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string approveYn { get; set; }
        public string userTypeCd { get; set; }
        public string userTypeName { get; set; }
        public string approveKey { get; set; }
        public string systemKey { get; set; }
        public string programId { get; set; }
        public string marketUserId { get; set; }
        public string channelCode { get; set; }
        /// <summary>
        /// remainDays stays text like every other field here, so callers that need a count must
        /// parse it.
        /// </summary>
        public string remainDays { get; set; }
        public string approveYnName { get; set; }
        public string approveDesc { get; set; }
        public string validYn { get; set; }
    }
}
