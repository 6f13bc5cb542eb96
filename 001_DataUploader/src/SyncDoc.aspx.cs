/*
 * Pushes one document, given by DOC and Anno in the query, together with its customer.
 * GestData.proc.getDocsUrls builds both addresses; demo mode lists them HTML-encoded, and normal
 * mode requests them one by one, ignoring failures.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;

namespace DataUploader {
    public partial class SyncDoc : System.Web.UI.Page  {
        protected void Page_Load(object sender, EventArgs e)  {
            bool demoMode = false;
            string DOC = "";
            string Anno = "";
            try {
                 // An unparsable DemoMode throws here before DOC and Anno are read, so both stay
                 // empty and nothing is looked up.
                 demoMode = Convert.ToBoolean(Request.QueryString["DemoMode"]);
                 DOC = Request.QueryString["DOC"];
                 Anno = Request.QueryString["Anno"];
            } catch { }
            // Both the document code and the year must be given before anything is looked up; a
            // parameter missing from the query is null.
            if (!string.IsNullOrEmpty(DOC) && !string.IsNullOrEmpty(Anno)) {
                // Two entries come back, the document's address and then the customer's; the first
                // stays null if no document matched.
                string[] listUrls = GestData.proc.getDocsUrls(DOC, Anno);
                if (demoMode) {
                    lblOut.Text = string.Format("DEMO MODE!<br/>DOC: {0}/{1}", HttpUtility.HtmlEncode(DOC), HttpUtility.HtmlEncode(Anno));
                    for (int i = 0; i < listUrls.Length; i++) {
                        lblOut.Text += string.Format("<br/>{0:000}) {1}",i + 1, HttpUtility.HtmlEncode(listUrls[i]));
                    }
                } else {
                    lblOut.Text = string.Format("Normal MODE!<br/>DOC: {0}/{1}", HttpUtility.HtmlEncode(DOC), HttpUtility.HtmlEncode(Anno));
                    WebClient client = new WebClient();
                    for (int i = 0; i < listUrls.Length; i++) {
                        try
                        {
                            // A null entry makes DownloadString throw, the empty catch swallows
                            // it, and the loop carries on.
                            client.DownloadString(listUrls[i]);
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
