using System;
using CyraVo;

namespace CyraVoExample
{
    public partial class Default : ApplicationSimplePage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Button btnWIP;

        protected override void Page_Load(object sender, EventArgs e)
        {
            httpLog("visita Default.aspx");
        }

        protected void btnWIP_Click(object sender, EventArgs e)
        {
            httpLog("richiesta pagina WIP", tipoLog.DEBUG);
            paginaWIP("Lavori in corso", "Questa pagina è in costruzione");
        }
    }
}
