/*
 * Queries a storage cluster's XML admin API over HTTPS for one SnapMirror relationship and returns
 * its fields as strings. The constructor reads host, user and password from the shared Config
 * singleton, so the command-line options must be loaded before an instance is created.
 * GetSnapMirrorInfo posts a snapmirror-get-iter query, checks both the HTTP status and the API's
 * own status attribute, and flattens the first matching record into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Paessler.Config;
using Paessler.Logging;

namespace NetAppOntapAPI
{
    public class NetAppServer
    {
        private static readonly XNamespace _ns = "http://www.netapp.com/filer/admin";

        /// <summary>
        /// Every key listed here is always present in the returned dictionary; a field the reply
        /// omits keeps an empty string as its value.
        /// </summary>
        private static readonly string[] _snapMirrorFields = ("is-healthy unhealthy-reason lag-time last-transfer-duration "
            + "last-transfer-size last-transfer-type last-transfer-end-timestamp last-transfer-error relationship-status "
            + "resync-failed-count update-failed-count policy-type mirror-state").Split(' ');

        private readonly Logger _log;
        private readonly HttpClient _client = new HttpClient();
        private readonly string _url;

        public NetAppServer(ref Logger log)
        {
            _log = log;
            _url = "https://" + Config.Instance["host"] + "/servlets/netapp.servlets.admin.XMLrequest_filer";
            var credentials = Encoding.UTF8.GetBytes(Config.Instance["user"] + ":" + Config.Instance["password"]);
            _client.DefaultRequestHeaders.Add("Authorization", "Basic " + Convert.ToBase64String(credentials));
        }

        public Dictionary<string, string> GetSnapMirrorInfo(string id)
        {
            // Wrapping the id in an XElement escapes any XML special characters before the id is
            // spliced into the hand-built request string.
            var request = "<netapp version=\"1.100\" xmlns=\"" + _ns + "\"><snapmirror-get-iter><query><snapmirror-info>"
                + new XElement("relationship-id", id) + "</snapmirror-info></query></snapmirror-get-iter></netapp>";
            _log.Log("POST " + _url + " " + request);

            // This blocks on the async call, and EnsureSuccessStatusCode throws for any non-2xx
            // reply before the body is read.
            var response = _client.PostAsync(_url, new StringContent(request, Encoding.UTF8, "text/xml"))
                .GetAwaiter().GetResult().EnsureSuccessStatusCode();
            var results = XElement.Load(response.Content.ReadAsStream()).Element(_ns + "results");
            if ((string)results.Attribute("status") != "passed")
            {
                throw new Exception((string)results.Attribute("reason"));
            }

            var info = results.Descendants(_ns + "snapmirror-info").FirstOrDefault()
                ?? throw new Exception("SnapMirror relationship " + id + " not found");
            var fields = _snapMirrorFields.ToDictionary(name => name, name => "");
            // Reply elements that are not in the field list are added as extra keys rather than
            // dropped.
            foreach (var field in info.Elements())
            {
                fields[field.Name.LocalName] = field.Value;
            }
            return fields;
        }
    }
}
