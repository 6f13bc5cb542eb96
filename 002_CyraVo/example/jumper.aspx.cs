using System;
using CyraVo;

namespace CyraVoExample
{
    /// <summary>
    /// pagina del link dell'email con l'AuthKey ({baseUrl}/jumper?UserAuthkey=...&amp;USER_NAME=...):
    /// registra il dispositivo e torna a Default.aspx
    /// </summary>
    public partial class jumper : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            devicesAuthProxy.stObj.enrollDevice(Request.QueryString["UserAuthkey"] ?? "", Request.UserHostAddress, Request.UserHostName,
                Request.UserAgent, Request.QueryString["USER_NAME"] ?? "");
            Response.Redirect("Default.aspx");
        }
    }
}
