using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;

namespace CyraVo
{
    /// <summary>
    /// invio email con SmtpClient, come lo imposta la configurazione (system.net/mailSettings/smtp)
    /// </summary>
    public class gestEmail
    {
        /// <summary>
        /// singleton per le email del modulo Devices-Auth
        /// </summary>
        public static gestEmail geAuth = new gestEmail();

        /// <summary>
        /// manda un messaggio HTML
        /// </summary>
        public void mandaEmail(string da, string a, string oggetto, string corpoHtml)
        {
            using (MailMessage messaggio = new MailMessage(da, a, oggetto, corpoHtml) { IsBodyHtml = true })
            using (SmtpClient client = new SmtpClient())
            {
                // SmtpClient di Mono prende dalla configurazione solo server, porta e mittente: il metodo
                // di consegna e la cartella (relativa alla cartella base dell'applicazione) si impostano qui
                SmtpSection conf = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
                if (conf != null && conf.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.DeliveryMethod = conf.DeliveryMethod;
                    client.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, conf.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                client.Send(messaggio);
            }
        }
    }
}
