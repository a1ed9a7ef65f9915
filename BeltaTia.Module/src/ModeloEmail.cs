/*
 * Persistent XPO email template, holding a subject and an HTML body that contain placeholder tags
 * of the form "<#Name>". The two MontaEmail overloads fill these tags, one from a proposal and a
 * contact and the other from a critical analysis and a user. Each tag is replaced twice, first in
 * its entity-escaped form "&lt;#Name&gt;" and then in its raw form, so it matches whichever way it
 * is stored in the body. The proposal overload asks the database for an approval link through
 * LinkAprovacao. The analysis overload renders the answers through QuestionarioCompleto. Both
 * overloads rethrow any failure as a new Exception.
 */
namespace BeltaTia.Module
{
    using System;
    using System.Linq;
    using System.Text;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using System.Net.Mail;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Actions;
    using DevExpress.ExpressApp.SystemModule;
    using DevExpress.Xpo.Metadata;
    using System.ComponentModel;
    using DevExpress.ExpressApp.Reports;
    using DevExpress.ExpressApp.Model;
    using DevExpress.Persistent.Base;
    using DevExpress.ExpressApp.Security;
    using DevExpress.ExpressApp.Utils;
    using System.Data.Common;

    [DefaultClassOptions]
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    [DefaultProperty("Assunto")]
    public class ModeloEmail : XPCustomObject
    {
        /// <summary>
        /// These are the entity-escaped delimiters a tag has inside HTML text, so
        /// "&lt;#NumProposta&gt;" written into HTML content is stored as
        /// "&amp;lt;#NumProposta&amp;gt;".
        /// </summary>
        public const string cAberturaTagHTML = "&lt;";
        public const string cFechamentoTagHTML = "&gt;";
        public const string cAberturaTagTXT = "<";
        public const string cFechamentoTagTXT = ">";
        /// <summary>
        /// These are bare tag names. A full tag is the opening delimiter, "#", the name and the
        /// closing delimiter, for example "&lt;#NumProposta&gt;".
        /// </summary>
        public const string cTagLinkAprovacao = @"LinkAprovacao";
        public const string cTagNumProposta = @"NumProposta";
        public const string cTagValProposta = @"ValProposta";
        public const string cTagNomeContato = @"NomeContato";
        public const string cTagUnidadeNegocio = @"UnidadeNegocio";
        public const string cTagUsuario = @"Usuario";
        public const string cTagCargoContato = @"CargoContato";
        public const string cTagCargoUsuario = @"CargoUsuario";
        public const string cTagLinkProposta = @"LinkProposta";
        public const string cTagDataAnaliCrit = @"DataAnaliCrit";
        public const string cTagUsuarioAnaliCrit = @"UsuarioAnaliCrit";
        public const string cTagStatusAnaliCrit = @"StatusAnaliCrit";
        public const string cTagQuestionarioAC = @"QuestionarioAC";

        /// <summary>
        /// Proposta takes the value 0 and AnaliseCritica is set to 2, so no member has the value 1.
        /// TipoText reads the DisplayName attributes placed on these members.
        /// </summary>
        public enum eTipo
        {
            [DevExpress.Xpo.DisplayName("Proposta")]
            Proposta,
            [DevExpress.Xpo.DisplayName("Análise Crítica")]
            AnaliseCritica = 2
        }

        private eTipo _Tipo;
        private int _CodModeloEmail;
        private string _Assunto;
        private string _Corpo;

        /// <summary>
        /// Sets the subject and body that a new template starts with: a placeholder subject and an
        /// empty paragraph.
        /// </summary>
        public ModeloEmail(Session session) : base(session) 
        {
            Assunto = "[Nova Mensagem]";
            Corpo = "<p></p>";
        }

        public eTipo Tipo
        {
            get { return _Tipo; }
            set { this.SetPropertyValue("Tipo", ref _Tipo, value); }
        }

        /// <summary>
        /// Finds the enum field whose name matches Tipo by reflection. If that field carries
        /// exactly one DevExpress DisplayName attribute, its text is returned; otherwise the XAF
        /// EnumDescriptor caption is used. A value outside the enum, such as 1, formats as "1", so
        /// GetField returns null and the getter throws.
        /// </summary>
        public string TipoText
        {
            get
            {
                string lText = "";
                Object[] att = typeof(eTipo).GetField(this.Tipo.ToString()).
                    GetCustomAttributes(typeof(DevExpress.Xpo.DisplayNameAttribute), false);

                //Forma usual
                if (att.Length == 1)
                {
                    lText = ((DevExpress.Xpo.DisplayNameAttribute)att[0]).DisplayName;
                }
                //Forma XAF
                else
                {
                    EnumDescriptor descriptor = new EnumDescriptor(typeof(eTipo));
                    lText = descriptor.GetCaption(this.Tipo);
                }

                return lText;
            }
        }
        
        /// <summary>
        /// The key is generated by the database layer and hidden from the UI.
        /// </summary>
        [Key(true)]
        [Browsable(false)]
        public int CodModeloEmail
        {
            get
            {
                return _CodModeloEmail;
            }
            set
            {
                SetPropertyValue("CodModeloEmail", ref _CodModeloEmail, value);
            }
        }

        /// <summary>
        /// The subject column holds at most 120 characters.
        /// </summary>
        [Size(120)]
        public string Assunto
        {
            get
            {
                return _Assunto;
            }
            set
            {
                SetPropertyValue("Assunto", ref _Assunto, value);
            }
        }

        /// <summary>
        /// The body is stored with unlimited size because it holds full HTML.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Corpo
        {
            get
            {
                return _Corpo;
            }
            set
            {
                SetPropertyValue("Corpo", ref _Corpo, value);
            }
        }

        /// <summary>
        /// Builds the escaped form of a tag, for example "NumProposta" becomes
        /// "&amp;lt;#NumProposta&amp;gt;".
        /// </summary>
        private string MontaTagHTML(string Tag)
        {
            return cAberturaTagHTML + "#" + Tag + cFechamentoTagHTML;
        }

        /// <summary>
        /// Builds the raw form of a tag, for example "NumProposta" becomes "&lt;#NumProposta&gt;".
        /// </summary>
        private string MontaTagTXT(string Tag)
        {
            return cAberturaTagTXT + "#" + Tag + cFechamentoTagTXT;
        }

        /// <summary>
        /// Help text that is not stored. It lists each tag in raw form with a Portuguese
        /// description, one tag per line, built fresh on each read.
        /// </summary>
        [NonPersistent()]
        public string Tags
        {
            get
            {
                StringBuilder lTags = new StringBuilder();

                lTags.Append(MontaTagTXT(cTagNumProposta));
                lTags.AppendLine(" - Número da proposta");

                lTags.Append(MontaTagTXT(cTagValProposta));
                lTags.AppendLine(" - Validade da proposta no formato dd/mm/yyyy");

                lTags.Append(MontaTagTXT(cTagLinkAprovacao));
                lTags.AppendLine(" - Link de aprovação da proposta. O link só ira aparecer para usuários que podem aprovar a proposta pela internet");

                lTags.Append(MontaTagTXT(cTagNomeContato));
                lTags.AppendLine(" - Nome do contato que o email está sendo destinado");

                lTags.Append(MontaTagTXT(cTagCargoContato));
                lTags.AppendLine(" - Cargo do contato que o email está sendo destinado");

                lTags.Append(MontaTagTXT(cTagUnidadeNegocio));
                lTags.AppendLine(" - Nome da Unidade de Negócio do usuário logado");

                lTags.Append(MontaTagTXT(cTagUsuario));
                lTags.AppendLine(" - Nome do usuário logado");

                lTags.Append(MontaTagTXT(cTagCargoUsuario));
                lTags.AppendLine(" - Cargo do usuário logado");

                lTags.Append(MontaTagTXT(cTagDataAnaliCrit));
                lTags.AppendLine(" - Data da realização da análise crítica");

                lTags.Append(MontaTagTXT(cTagUsuarioAnaliCrit));
                lTags.AppendLine(" - Usuário que respondeu as questões da análise crítica");

                lTags.Append(MontaTagTXT(cTagQuestionarioAC));
                lTags.AppendLine(" - Questionário completo(com respostas e observações) da análise crítica");

                lTags.Append(MontaTagTXT(cTagStatusAnaliCrit));
                lTags.AppendLine(" - Status atual da análise crítica");

                lTags.Append(MontaTagTXT(cTagLinkProposta));
                lTags.AppendLine(" - Hyperlink direto para uma proposta");

                return lTags.ToString();
            }
        }

        /// <summary>
        /// Builds a proposal email. The sender address comes from the configuration value
        /// "UNILIVE_FROM", read through CFGNetC.ObterValor with the object space. An empty pAssunto
        /// or pCorpo falls back to the stored Assunto or Corpo, but null is not treated as empty
        /// and passes through as is. Tags are filled in a fixed order, the signature is appended,
        /// and the contact's email becomes the only recipient.
        /// </summary>
        public MailMessage MontaEmail(DevExpress.ExpressApp.Xpo.XPObjectSpace ObjSpace, Proposta Proposta, IContato Contato, string pCorpo, string pAssunto)
        {
            try
            {
                MailMessage Email = new MailMessage();
                Email.From = new MailAddress(CFGNetC.ObterValor(ObjSpace, "UNILIVE_FROM"));
                Email.IsBodyHtml = true;
                Email.Subject = (pAssunto == "") ? this.Assunto : pAssunto;

                //Substitui replacements por vez
                string lCorpoAtu = (pCorpo == "") ? this.Corpo : pCorpo;

                // When a replacement value such as a null Cargo is passed, String.Replace removes
                // the tag instead of failing.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagNomeContato), Contato.Nome);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagNomeContato), Contato.Nome);

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagCargoContato), Contato.Cargo);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagCargoContato), Contato.Cargo);

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagNumProposta), Proposta.NumeroProposta);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagNumProposta), Proposta.NumeroProposta);

                // In the "dd/MM/yyyy" pattern, "/" is the current culture's date separator, so the
                // output is not always slash-separated.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagValProposta), Proposta.DataValidade.ToString("dd/MM/yyyy"));
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagValProposta), Proposta.DataValidade.ToString("dd/MM/yyyy"));

                // LinkAprovacao runs once for each tag form, so a valid proposal triggers two
                // database queries.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagLinkAprovacao), LinkAprovacao(Proposta, Contato));
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagLinkAprovacao), LinkAprovacao(Proposta, Contato));

                // The current user is fetched into ObjSpace so that its references are read
                // through the same object space. When lUsuario is null, the business unit, user
                // and job-title tags become empty strings. The code assumes lUsuario.UN is set
                // whenever a user exists.
                Usuario lUsuario = ObjSpace.GetObject(SecuritySystem.CurrentUser as Usuario);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagUnidadeNegocio), (lUsuario != null)?lUsuario.UN.Identificacao: string.Empty);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagUnidadeNegocio), (lUsuario != null) ? lUsuario.UN.Identificacao : string.Empty);
                
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagUsuario), (lUsuario != null) ? lUsuario.Nome : string.Empty);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagUsuario), (lUsuario != null) ? lUsuario.Nome : string.Empty);

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagCargoUsuario), (lUsuario != null) ? lUsuario.Cargo : string.Empty);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagCargoUsuario), (lUsuario != null) ? lUsuario.Cargo : string.Empty);

                //Se tiver assinatura anexa
                if (lUsuario != null && lUsuario.AssinaturaEmail != null)
                {
                    // The signature goes after two line breaks, with Windows line breaks turned
                    // into <br/>. Here it is appended after all replacements, so any tag written
                    // inside the signature stays unreplaced.
                    lCorpoAtu = lCorpoAtu + @"</br></br>" + lUsuario.AssinaturaEmail.Replace("\r\n","<br/>");
                }
                
                Email.Body = lCorpoAtu;
                // MailAddressCollection.Add throws on a null or empty address, which sends control
                // to the catch block below.
                Email.To.Add(Contato.Email);
                return Email;
            }
            catch (Exception e)
            {
                // The original exception is not chained. If the contact has no email, the message
                // says so. Otherwise only the inner exception's message and stack trace are added,
                // and when there is no inner exception only the generic text remains.
                string lMensagem = System.Environment.NewLine + "Erro na montagem do e-mail...";
                if (string.IsNullOrEmpty(Contato.Email)){
                    lMensagem += System.Environment.NewLine + "Não foi possível concluir a análise crítica, pois o usuário " + Contato.Nome + " não possuí um e-mail cadastrado." + System.Environment.NewLine + "Realize o cadastro para continuar a operação.";
                }else if (e.InnerException != null)
                    lMensagem += System.Environment.NewLine + e.InnerException.Message + System.Environment.NewLine +
                             e.InnerException.StackTrace;

                throw new Exception(lMensagem);
            }
        }

        /// <summary>
        /// Returns the HTML for the approval link, or "" when no link applies. A link is produced
        /// only when all of these hold: the contact can approve, the proposal version is
        /// Finalizada, the status is neither Aprovada nor Cancelada, and the contact is the Contato
        /// class and not another IContato. For example, a finalized version with status Aberta for
        /// an approving Contato queries the database, while status Aprovada returns "" and the tag
        /// is simply removed.
        /// </summary>
        private string LinkAprovacao(Proposta Proposta, IContato Contato)
        {
            string lRetorno = "";

            bool lValido = (Contato.AprovaProposta && Proposta.VersaoStatus == StatusVersao.Finalizada
                && Proposta.Status.TipoStatus != TipoStatusProposta.Aprovada && !(Proposta.Status.TipoStatus == TipoStatusProposta.Cancelada)
                );

            if (lValido && Contato is BeltaTia.Module.Contato)
            {
                int lCodContato = ((Contato)Contato).CodContato;
                // The command is taken from the proposal's session and disposed when the block
                // ends.
                using (DbCommand lComando = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Proposta.Session))
                {
                    // The named bind parameters ":CodProposta" and ":CodContato" are matched by
                    // the parameter names set below, which are written without the colon.
                    lComando.CommandText = "select pkgbeltatia.GeraLinkAprovacaoHTMLTAG(:CodProposta, :CodContato) from dual";

                    DbParameter lParam = lComando.CreateParameter();
                    lParam.ParameterName = "CodProposta";
                    lParam.Value = Proposta.CodProposta;
                    lComando.Parameters.Add(lParam);

                    lParam = lComando.CreateParameter();
                    lParam.ParameterName = "CodContato";
                    lParam.Value = lCodContato;
                    lComando.Parameters.Add(lParam);

                    // A null scalar result would throw here, while a DBNull value converts to "".
                    lRetorno = lComando.ExecuteScalar().ToString();
                }
            }

            return lRetorno;
        }

        /// <summary>
        /// Builds a critical-analysis email for a Usuario recipient. The sender address is read
        /// through the analysis's session. The current user is used directly, without being fetched
        /// into that session, and is only read. Unlike the proposal overload, the signature is
        /// appended before the proposal and analysis tags are filled, so those tags inside a
        /// signature do get replaced.
        /// </summary>
        public MailMessage MontaEmail(AnaliseCritica AnaliseCriticaAtual, Usuario Contato, string pCorpo, string pAssunto)
        {
            try
            {
                MailMessage Email = new MailMessage();
                Email.From = new MailAddress(CFGNetC.ObterValor(AnaliseCriticaAtual.Session, "UNILIVE_FROM"));
                Email.IsBodyHtml = true;
                Email.Subject = (pAssunto == "") ? this.Assunto : pAssunto;

                string lCorpoAtu = (pCorpo == "") ? this.Corpo : pCorpo;
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagNomeContato), Contato.Nome);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagNomeContato), Contato.Nome);


                //Usuário logado
                Usuario lUsuario = SecuritySystem.CurrentUser as Usuario;
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagUnidadeNegocio), (lUsuario != null) ? lUsuario.UN.Identificacao : string.Empty);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagUnidadeNegocio), (lUsuario != null) ? lUsuario.UN.Identificacao : string.Empty);

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagUsuario), (lUsuario != null) ? lUsuario.Nome : string.Empty);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagUsuario), (lUsuario != null) ? lUsuario.Nome : string.Empty);

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagCargoContato), Contato.Cargo);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagCargoContato), Contato.Cargo);

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagCargoUsuario), (lUsuario != null) ? lUsuario.Cargo : string.Empty);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagCargoUsuario), (lUsuario != null) ? lUsuario.Cargo : string.Empty);

                if (lUsuario != null && lUsuario.AssinaturaEmail != null)
                {
                    lCorpoAtu = lCorpoAtu + @"</br></br>" + lUsuario.AssinaturaEmail.Replace("\r\n", "<br/>");
                }

                // The proposal number comes from the proposal linked to the analysis, so that link
                // must be set.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagNumProposta), AnaliseCriticaAtual.CodProposta.NumeroProposta);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagNumProposta), AnaliseCriticaAtual.CodProposta.NumeroProposta);

                // ToShortDateString formats the date with the current culture's short date
                // pattern.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagDataAnaliCrit), AnaliseCriticaAtual.DhAnaliseCritica.ToShortDateString());
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagDataAnaliCrit), AnaliseCriticaAtual.DhAnaliseCritica.ToShortDateString());

                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagUsuarioAnaliCrit), AnaliseCriticaAtual.RegistroRespondeu.Nome);
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagUsuarioAnaliCrit), AnaliseCriticaAtual.RegistroRespondeu.Nome);

                // Only the escaped form, which sits in HTML text, gets the status wrapped in bold
                // red markup; the raw form receives the plain status text.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagStatusAnaliCrit), "<b><font color=\"red\">" + AnaliseCriticaAtual.StatusText + "</font></b>");
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagStatusAnaliCrit), AnaliseCriticaAtual.StatusText);

                // QuestionarioCompleto runs once for each tag form, and each run adds another sort
                // entry and walks the answers again.
                lCorpoAtu = lCorpoAtu.Replace(MontaTagHTML(cTagQuestionarioAC), QuestionarioCompleto(AnaliseCriticaAtual));
                lCorpoAtu = lCorpoAtu.Replace(MontaTagTXT(cTagQuestionarioAC), QuestionarioCompleto(AnaliseCriticaAtual));

                Email.Body = lCorpoAtu;
                Email.To.Add(Contato.Email);
                return Email;
            }
            catch (Exception e)
            {
                string lMensagem = System.Environment.NewLine + "Erro na montagem do e-mail...";
                if (string.IsNullOrEmpty(Contato.Email)){
                    lMensagem += System.Environment.NewLine + "Não foi possível concluir a análise crítica, pois o usuário " + Contato.Nome + " não possuí um e-mail cadastrado." + System.Environment.NewLine + "Realize o cadastro para continuar a operação.";
                }else if (e.InnerException != null){
                    lMensagem += System.Environment.NewLine + e.InnerException.Message + System.Environment.NewLine +
                             e.InnerException.StackTrace;
                }

                throw new Exception(lMensagem);
            }
         }
        
        /// <summary>
        /// Renders every answer as the question in bold, a line break, the answer text followed by
        /// ". ", the observation, and a closing &lt;br&gt;. For example, one answer gives
        /// "&lt;b&gt;Q&lt;/b&gt;&lt;br&gt;Sim. obs&lt;br&gt;". Each call adds another ascending
        /// sort by question description to the collection's Sorting, so repeated calls stack
        /// identical entries. An analysis with no answers yields "".
        /// </summary>
        public string QuestionarioCompleto(AnaliseCritica AnaliseCriticaAtual)
        {
            string lQuestionario = "";

            AnaliseCriticaAtual.Respostas.Sorting.Add(new SortProperty("CodAnaliseCriticaPergunta.DescAnaliseCriticaPergunta", DevExpress.Xpo.DB.SortingDirection.Ascending));
            foreach (AnaliseCriticaResposta lResposta in AnaliseCriticaAtual.Respostas)
            {
                lQuestionario = lQuestionario + "<b>" + lResposta.CodAnaliseCriticaPergunta.DescAnaliseCriticaPergunta + "</b><br>";
                lQuestionario = lQuestionario + lResposta.RespostaText + ". ";
                lQuestionario = lQuestionario + lResposta.Observacao + "<br>";
            }
            return lQuestionario;
        }

        public string ReplaceTagsContato(string pCorpo, Usuario Contato)
        {
            return "";
        }
    }
}
