/*
 * Shows two session values as encoded label text. The page only reads the session, so titoloWIP
 * and descrizioneWIP must be stored before this page loads.
 */
using System;
using System.Web;

namespace CyraVoExample
{
    /// <summary>
    /// pagina di ApplicationSimplePage.paginaWIP: mostra titoloWIP e descrizioneWIP dalla sessione
    /// </summary>
    public partial class WIP : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblTitolo;
        protected global::System.Web.UI.WebControls.Label lblDescrizione;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The object overload of HtmlEncode is used, so whatever the session holds is turned
            // into text before encoding.
            lblTitolo.Text = HttpUtility.HtmlEncode(Session["titoloWIP"]);
            lblDescrizione.Text = HttpUtility.HtmlEncode(Session["descrizioneWIP"]);
        }
    }
}
