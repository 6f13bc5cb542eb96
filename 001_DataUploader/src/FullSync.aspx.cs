/*
 * Pushes documents that are newer than the remote side's last NUMERO. It downloads that number
 * from remoteDocUrl, then asks GestData.proc for the address of each newer document and of its
 * customer. In demo mode it lists those addresses HTML-encoded; otherwise it requests each one and
 * ignores any failure.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using System.Configuration;

namespace DataUploader {
    public partial class FullSync : System.Web.UI.Page  {
        protected void Page_Load(object sender, EventArgs e)  {
            bool demoMode = false;
            try {
                // A missing DemoMode converts to false, and unparsable text throws and leaves it
                // false.
                demoMode = Convert.ToBoolean(Request.QueryString["DemoMode"]);
            } catch { }
            int numeroFrom = 0;
            WebClient client;
            string result;
            try {
                client = new WebClient();
                result = client.DownloadString(ConfigurationManager.AppSettings["remoteDocUrl"]);
                // If the download or the parse fails, numeroFrom stays 0 and every document above
                // NUMERO 0 qualifies.
                numeroFrom = Convert.ToInt32(result);
            } catch { }

            string[] listUrls = GestData.proc.getNewDocsUrls(numeroFrom) ;
            if (demoMode) {
                lblOut.Text = string.Format("DEMO MODE!<br/>ultimo NUMERO: {0}", numeroFrom);
                for (int i = 0; i < listUrls.Length; i++) {
                    lblOut.Text += string.Format("<br/>{0:000}) {1}",i + 1, HttpUtility.HtmlEncode(listUrls[i]));
                }
            } else {
                lblOut.Text = string.Format("Normal MODE!<br/>{0}", numeroFrom);
                client = new WebClient();
                for (int i = 0; i < listUrls.Length; i++) {
                    try {
                        client.DownloadString(listUrls[i]);
                    } catch { }
                }
            }
        }
    }
}
