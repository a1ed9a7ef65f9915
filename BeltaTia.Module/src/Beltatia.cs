/*
 * Exposes yes/no feature switches read from the application's appSettings, and sends a mail
 * message over SMTP. The SMTP server, port, user, password and SSL flag come from the
 * session-scoped CFGNetC store, not from appSettings. EnviarEmail first hands the session's
 * connection and the message to UniProjectUtils.VerificarEnvioEmail, and only after that returns
 * does it build the client and send.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;
using DevExpress.Xpo;
using UnicorpLib;

namespace BeltaTia.Module
{
    public static class Beltatia
    {
        public static bool MostrarMenuRelatorios
        {
            // The comparison is ordinal and case-sensitive, so only an exact "S" turns the switch
            // on. A missing key returns null and reads as false; the same holds for the three
            // switches below.
            get { return ConfigurationManager.AppSettings["MostrarMenuRelatorios"] == "S"; }
        }

        public static bool MostrarMenuPropostasAvaliadas
        {
            get { return ConfigurationManager.AppSettings["MostrarMenuPropostasAvaliadas"] == "S"; }
        }

        public static bool IntegracaoUnilims
        {
            get { return ConfigurationManager.AppSettings["IntegracaoUnilims"] == "S"; }
        }

        public static bool IntegracaoUnilaudo
        {
            get { return ConfigurationManager.AppSettings["IntegracaoUnilaudo"] == "S"; }
        }

        public static void EnviarEmail(MailMessage mailProposta, Session session)
        {
            UniProjectUtils.VerificarEnvioEmail(UniLIMSXPOOracleProvider.ObterConexãoDaSessao(session), mailProposta);

            // The port text is parsed with Convert.ToInt32, so a non-numeric value throws
            // FormatException before anything is sent.
            SmtpClient smtpClientTmp = new SmtpClient(CFGNetC.ObterValor(session, "UNILIVE_SMTP"), Convert.ToInt32(CFGNetC.ObterValor(session, "UNILIVE_PORT")));
            smtpClientTmp.UseDefaultCredentials = false;
            smtpClientTmp.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtpClientTmp.Credentials = new NetworkCredential(CFGNetC.ObterValor(session, "UNILIVE_USER"), CFGNetC.ObterValor(session, "UNILIVE_PASS"));
            // ToUpper makes both "s" and "S" enable SSL, unlike the appSettings switches above,
            // which need an exact "S".
            smtpClientTmp.EnableSsl = CFGNetC.ObterValor(session, "UNILIVE_USARSSL").ToUpper() == "S";
            // The timeout is in milliseconds: 20000 gives the synchronous Send 20 seconds.
            smtpClientTmp.Timeout = 20000;
            // Send blocks until the server answers. Any SMTP failure propagates to the caller.
            smtpClientTmp.Send(mailProposta);
        }
    }
}
