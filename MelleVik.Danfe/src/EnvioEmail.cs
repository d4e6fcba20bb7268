/*
 * Sends email over SMTP using an Email configuration object: one method mails an error
 * notification and the other sends a test message to check the settings. Both build the client the
 * same way, setting port and SSL only when a positive port is configured. Both rethrow any failure
 * as an ApplicationException whose text joins the outer and inner exception messages.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Net.Mail;
using System.Net;
using MelleVik.Danfe.Utils;
using MelleVik.Modelo.Entidades;

namespace MelleVik.Danfe
{
    public class EnvioEmail
    {
        public static void EnviarEmail(Email configEmail, String mensagem)
        {
            try
            {
                var smtpClient = new SmtpClient(configEmail.ServidorSmtp)
                {
                    Credentials = new NetworkCredential(configEmail.Usuario,
                                                        configEmail.Senha)
                };

                // With a port of zero or less, the client keeps the port and SSL setting it was
                // created with, and NaoUsarSsl has no effect.
                if (configEmail.Porta > 0)
                {
                    smtpClient.Port = configEmail.Porta;
                    smtpClient.EnableSsl = !configEmail.NaoUsarSsl;
                }

                //Remetente Email
                MailAddress from = new MailAddress("suporte@empresa.example", "IxviniaDanfe");
                // The configured sender address is the recipient here, so the notification goes to
                // that mailbox while a fixed address appears as the sender.
                MailAddress to = new MailAddress(configEmail.EmailRemetente);

                //Email 
                var mail = new MailMessage(from, to)
                {
                    Subject = String.Format("Notificação de erro programa IxviniaDanfe - {0}", DateTime.Now.ToString("dd/MM/yyyy")),
                    DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess
                };

                // The same configured address is also added as a blind copy.
                MailAddress copiaOculta = new MailAddress(configEmail.EmailRemetente);

                mail.Bcc.Add(copiaOculta);

                //Corpo do email
                String body = String.Empty;
                // The body is the message, then a period, a blank line and the program name as a
                // signature; for a mensagem of "Falha" it reads "Falha." followed by two line
                // breaks and the name.
                body += String.Format("{0}", mensagem);
                body += String.Format("{0}{1}{2}{3}", ".",
                                           Environment.NewLine,
                                           Environment.NewLine,
                                           "IxviniaDanfe");

                mail.Body = body;

                //Envio do email
                smtpClient.Send(mail);

            }
            catch (Exception ex)
            {

                // Only the immediate inner exception's message is kept, so deeper causes and the
                // stack trace are lost.
                throw new ApplicationException(String.Format("Erro ao enviar email: {0}{1}{2}",
                                                             ex.Message,
                                                             Environment.NewLine,
                                                             (ex.InnerException != null) ? ex.InnerException.Message : String.Empty));

            }
        }

        /// <summary>
        /// Sends a message from the configured address to itself. Success returns true, but any
        /// failure comes out as an exception rather than a false result, so callers must catch it.
        /// </summary>
        public static bool TestarEnvioEmail(Email configEmail)
        {
            try
            {
                var smtpClient = new SmtpClient(configEmail.ServidorSmtp)
                {
                    Credentials = new NetworkCredential(configEmail.Usuario,
                                                        configEmail.Senha)
                };
                if (configEmail.Porta > 0)
                {
                    smtpClient.Port = configEmail.Porta;
                    smtpClient.EnableSsl = !configEmail.NaoUsarSsl;
                }

                //Remetente Email
                MailAddress from = new MailAddress(configEmail.EmailRemetente, "Teste Email");

                var mail = new MailMessage(from, from)
                {
                    Subject = String.Format("Teste Envio de Email IxviniaDanfe"),
                    Body = "Teste de envio de email pelo programa IxviniaDanfe."
                };
                smtpClient.Send(mail);


                return true;

            }
            catch (Exception ex)
            {
                throw new ApplicationException(String.Format("Erro ao enviar email: {0}{1}{2}",
                                                           ex.Message,
                                                           Environment.NewLine,
                                                           (ex.InnerException != null) ? ex.InnerException.Message : String.Empty));

            }
        }
    }
}
