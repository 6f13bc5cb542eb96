using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using logger;
using Newtonsoft.Json;

namespace CyraVo
{
    public class ApplicationSimplePage : System.Web.UI.Page
    {
        protected ApplicationSimplePage()
        {
        }

        /// <summary>
        /// override virtual page_load per gestire autenticazione, ecc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// WIP di base page...
        /// </summary>
        /// <param name="titoloWIP"></param>
        /// <param name="descrizioneWIP"></param>
        protected void paginaWIP(string titoloWIP, string descrizioneWIP)
        {
            // Both values must be stored before the redirect, because the redirect ends the
            // current response and WIP.aspx reads them from the session.
            Session["titoloWIP"] = titoloWIP;
            Session["descrizioneWIP"] = descrizioneWIP;
            Response.Redirect("WIP.aspx");
        }

        /// <summary>
        /// metodo di log base... compila stringa con l'host dell'utente
        /// </summary>
        /// <param name="_testoPre"></param>
        /// <returns></returns>
        public bool httpLog(string _testoPre)
        {
            bool answ = false;
            string prefissoHost = "";
            try
            {
                // Reading the host can throw when no request is available, so the error is
                // swallowed and the line is logged without the host prefix.
                prefissoHost = String.Format(" | {0} | ", Request.UserHostName);
            }
            catch
            {
            }

            // The host tag comes before the caller's text, giving " | host | text".
            lg.scriviLog(prefissoHost + _testoPre);
            return answ;
        }

        /// <summary>
        /// metodo di log base... compila stringa con l'host dell'utente
        /// </summary>
        /// <param name="testoLog"></param>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public bool httpLog(string testoLog, tipoLog tipo)
        {
            // Same as the overload above, but the log type is passed on to the logger.
            bool answ = false;
            string prefissoHost = "";
            try
            {
                // A failure here only drops the host prefix and never stops the log write.
                prefissoHost = String.Format(" | {0} | ", Request.UserHostName);
            }
            catch
            {
            }
            lg.scriviLog(prefissoHost + testoLog, tipo);
            return answ;
        }
    }
}
