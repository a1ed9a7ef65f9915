// The maker's UnicorpLib mail check, written from its caller in BeltaTia (Beltatia.EnviarEmail).
using System;
using System.Data.Common;
using System.Net.Mail;

namespace UnicorpLib
{
    public static class UniProjectUtils
    {
        /// <summary>
        /// Checks a message before it is sent: it needs a sender and at least one recipient.
        /// </summary>
        public static void VerificarEnvioEmail(DbConnection conexao, MailMessage mensagem)
        {
            if (mensagem.From == null || string.IsNullOrEmpty(mensagem.From.Address))
                throw new InvalidOperationException("O e-mail não tem remetente.");
            if (mensagem.To.Count + mensagem.CC.Count + mensagem.Bcc.Count == 0)
                throw new InvalidOperationException("O e-mail não tem destinatário.");
        }
    }
}
