/*
 * Wraps a server JSON reply, copying the result, version-update and program fields into string
 * properties and keeping the raw text in jsonString.
 */
using System.Text;
using System.Security.Policy;
using Newtonsoft.Json.Linq;

namespace TelviDex
{
    public class SystemInfo
    {
        public string resultCode { get; set; }
        public string resultMessage { get; set; }
        public string jsonString { get; set; }

        // version-up
        public string versionCheck { get; set; }
        public string appVersion { get; set; }
        public string updateUrl { get; set; }
        public string updateMessage { get; set; }
        public string ok { get; set; }

        public string programId { get; set; }

        /// <summary>
        /// Leaves every property null.
        /// </summary>
        public SystemInfo ()
        {

        }

        /// <summary>
        /// JObject.Parse throws on text that is not a JSON object. Each key is copied only when
        /// present, so absent keys leave their property null. A non-string value arrives as its
        /// JSON text, so a number 1 becomes "1".
        /// </summary>
        public SystemInfo (string jsonString)
        {
            this.jsonString = jsonString;

            JObject jObject = JObject.Parse(jsonString);
            if (jObject["resultCode"] != null)
            {
                this.resultCode = this.getDecode(jObject["resultCode"].ToString());
            }

            if (jObject["resultMessage"] != null)
            {
                this.resultMessage = this.getDecode(jObject["resultMessage"].ToString());
            }

            if (jObject["versionCheck"] != null)
            {
                this.versionCheck = this.getDecode(jObject["versionCheck"].ToString());
            }

            if (jObject["appVersion"] != null)
            {
                this.appVersion = this.getDecode(jObject["appVersion"].ToString());
            }


            if (jObject["updateUrl"] != null)
            {
                this.updateUrl = this.getDecode(jObject["updateUrl"].ToString());
            }

            if (jObject["updateMessage"] != null)
            {
                this.updateMessage = this.getDecode(jObject["updateMessage"].ToString());
            }

            if (jObject["ok"] != null)
            {
                this.ok = this.getDecode(jObject["ok"].ToString());
            }

            if (jObject["programId"] != null)
            {
                this.programId = this.getDecode(jObject["programId"].ToString());
            }
        }

        /// <summary>
        /// Encodes to UTF-8 and back, which returns text equal to the input for well-formed
        /// strings. Unpaired surrogates come back replaced with U+FFFD.
        /// </summary>
        public string getDecode(string inputValue)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(inputValue);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
