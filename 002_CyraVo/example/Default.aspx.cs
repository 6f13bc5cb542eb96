/*
 * Home page logic. Each load logs the visit, then asks the device-auth proxy whether the request's
 * auth cookie is valid. If it is, the user and menu labels are filled from the proxy; if not, a
 * not-registered message is shown. The WIP button logs at DEBUG level and passes a title and a
 * description to paginaWIP.
 */
using System;
using System.Web;
using CyraVo;

namespace CyraVoExample
{
    public partial class Default : ApplicationSimplePage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Button btnWIP;
        protected global::System.Web.UI.WebControls.Label lblUtente;
        protected global::System.Web.UI.WebControls.Label lblMenu;

        protected override void Page_Load(object sender, EventArgs e)
        {
            httpLog("visita Default.aspx");
            // dispositivo registrato (cookie di auth): utente e menu
            devicesAuthProxy auth = devicesAuthProxy.stObj;
            if (auth.checkAuthCookie())
            {
                // Both values are HTML-encoded before they reach the labels, so any markup in
                // mappaSito shows as literal text and is not rendered.
                lblUtente.Text = HttpUtility.HtmlEncode($"Utente: {auth.CognomeNome}");
                lblMenu.Text = HttpUtility.HtmlEncode(auth.mappaSito);
            }
            else
            {
                lblUtente.Text = "Dispositivo non registrato";
            }
        }

        protected void btnWIP_Click(object sender, EventArgs e)
        {
            httpLog("richiesta pagina WIP", tipoLog.DEBUG);
            paginaWIP("Lavori in corso", "Questa pagina è in costruzione");
        }
    }
}
