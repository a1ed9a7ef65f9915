/*
 * Drives the proposal critical-review workflow through the XAF application that the shared fixture
 * builds. It covers reviews per proposal version, answering from the nested answer list, approval
 * and rejection with e-mail, the proposal report preview, and e-mail template tags. Each test
 * calls Entra first, which fills perguntas and eu; R and the assertions read that state, so Entra
 * must come before them. Mostra opens objects in windows with controls, Acao finds actions by id,
 * and Lista and Responde work the answer grid. Mensagens reads what the fixture's mail sink wrote
 * to disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    /// <summary>
    /// The "app" collection gives every test here the same AppFixture instance, and xUnit runs the
    /// tests of that collection one at a time rather than in parallel.
    /// </summary>
    [Collection("app")]
    public class AnaliseCriticaTests
    {
        readonly AppFixture fixture;
        public AnaliseCriticaTests(AppFixture fixture) { this.fixture = fixture; }
        /// <summary>
        /// Keys of the four questions Entra creates, in the order of its comment. They are read
        /// after CommitChanges, so the stored keys are taken; R looks answers up by these values.
        /// </summary>
        int[] perguntas;
        /// <summary>
        /// The user as the security system returns it after logon. Assertions compare its login,
        /// name, e-mail address and unit with what the review and the messages record.
        /// </summary>
        Usuario eu;

        // A new start with a new user (e-mail, post, signature, every permission) logged on, and this test's questions:
        // 0 Prazo (default Sim), 1 Método and 2 Amostragem (unanswered), 3 inactive.
        XafApplication Entra()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var u = os.CreateObject<Usuario>();
            // Eight hex characters of a new Guid make the login, name and e-mail address distinct
            // on every call, so messages can be filtered by address.
            u.NomeLogin = u.Nome = "analista" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The CRLF in the signature matters: J60 and J62 expect it rendered as "Lab
            // Central<br/>Fone 1" at the end of each message body.
            u.SetPassword("senha"); u.Email = u.NomeLogin + "@lab.example"; u.Cargo = "Analista"; u.AssinaturaEmail = "Lab Central\r\nFone 1";
            var r = os.CreateObject<RegraAcesso>();
            r.NomeRegraAcesso = u.NomeLogin; u.Regras.Add(r);
            ((DevExpress.Persistent.Base.Security.ICustomizableRole)r).AddPermission(new ObjectAccessPermission(typeof(object), ObjectAccess.AllAccess));
            // The index decides each question's setup: i == 0 gets default Sim, the others
            // NaoRespondido, and i == 3 gets the inactive flag.
            var q = new[] { "Prazo viável?", "Método acreditado?", "Amostragem incluída?", "Inativa" }.Select((texto, i) =>
            {
                var p = os.CreateObject<AnaliseCriticaPergunta>();
                p.DescAnaliseCriticaPergunta = texto; p.RespostaPadrao = i == 0 ? AnaliseCriticaTipoResposta.Sim : AnaliseCriticaTipoResposta.NaoRespondido;
                string ativo = i == 3 ? "N" : "S";
                // The true argument also searches objects created but not yet committed in os. The
                // second "S" question therefore reuses the row the first one created instead of
                // adding another; only when nothing matches is a new Constantes created.
                p.ConsAtivo = os.FindObject<Constantes>(CriteriaOperator.Parse("GruConsts = 0 and Abrev = ?", ativo), true) ?? os.CreateObject<Constantes>();
                p.ConsAtivo.Abrev = ativo;
                return p;
            }).ToList();
            os.CommitChanges();
            perguntas = q.Select(p => p.CodAnaliseCriticaPergunta).ToArray();
            // Logon comes after the commit, because authentication looks the user up in the
            // database.
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = u.NomeLogin, Password = "senha" });
            eu = (Usuario)SecuritySystem.CurrentUser;
            return app;
        }

        /// <summary>
        /// Returns the answer in review a to question i of perguntas, or null when there is none.
        /// For example, R(a, 3) is null because inactive question 3 gets no answer row.
        /// SingleOrDefault throws if two rows answer the same question.
        /// </summary>
        AnaliseCriticaResposta R(AnaliseCritica a, int i) { return a.Respostas.SingleOrDefault(r => r.CodAnaliseCriticaPergunta.CodAnaliseCriticaPergunta == perguntas[i]); }

        /// <summary>
        /// Stores a setting as text under its parameter name, updating the row if it exists and
        /// creating it otherwise. CommitChanges saves every pending change in os, not only this
        /// setting.
        /// </summary>
        static void Config(IObjectSpace os, string chave, object valor)
        {
            // GetObjectByKey uses the parameter name as the key, so at most one row per name is
            // touched.
            CFGNetC c = os.GetObjectByKey<CFGNetC>(chave) ?? os.CreateObject<CFGNetC>();
            c.PARAMNETC = chave; c.VALORNETC = valor.ToString();
            os.CommitChanges();
        }

        // A saved proposal version with what its rules require; with 'anterior', the next version of that proposal.
        static Proposta NovaProposta(XafApplication app, Proposta anterior = null)
        {
            IObjectSpace os = app.CreateObjectSpace();
            // The random tag keeps the company, contact and channel names of each proposal
            // distinct.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var p = os.CreateObject<Proposta>();
            p.CodEmpresaSolicit = os.CreateObject<Empresa>();
            p.CodEmpresaSolicit.TpoPessoa = TipoPessoa.Juridica; p.CodEmpresaSolicit.Nome = p.CodEmpresaSolicit.NomeFantasia = "Empresa " + tag;
            p.Destinatario = os.CreateObject<Contato>();
            // AprovaProposta is set because J62's approval link appears only for a contact who
            // approves.
            p.Destinatario.DescContato = "Contato " + tag; p.Destinatario.CodBusinessPessoa = p.CodEmpresaSolicit; p.Destinatario.AprovaProposta = true;
            p.CanalVenda = os.CreateObject<CanaldeVenda>(); p.CanalVenda.Nome = p.CanalVenda.NomeFantasia = "Canal " + tag;
            p.CodCondPagamento = os.CreateObject<CondPagamento>(); p.CodCondPagamento.DescCondPagamento = "30 dias";
            p.CodFormaPagamento = os.CreateObject<FormaPagamento>(); p.CodFormaPagamento.DescFormaPagamento = "Boleto";
            p.DataValidade = DateTime.Today.AddDays(30); p.Frete = ResponsabilidadeFrete.Cliente;
            // Same year and number with VersaoNumero one higher make this row the next version of
            // anterior. For example, with anterior at version 1 the new row is version 2, and J57
            // expects its review to share the first review's number.
            if (anterior != null) { p.AnoProposta = anterior.AnoProposta; p.NumProposta = anterior.NumProposta; p.VersaoNumero = anterior.VersaoNumero + 1; }
            os.CommitChanges();
            return p;
        }

        static Window Mostra(XafApplication app, IObjectSpace os, object obj)
        {
            // A non-main window in the View template context; SetView and CreateControls below
            // give it a usable detail view.
            Window w = app.CreateWindow(TemplateContext.View, null, false);
            // GetObject brings obj into os, so the view edits the instance of the object space
            // passed in, not the caller's.
            w.SetView(app.CreateDetailView(os, os.GetObject(obj)));
            // Controls are created here because ControlValue, nested list frames and grid
            // appearance are read later in the tests.
            w.View.CreateControls();
            return w;
        }

        /// <summary>
        /// Searches the actions of every controller in the frame for the id. Single throws when no
        /// action or more than one has it, so a missing id fails the test at once.
        /// </summary>
        static T Acao<T>(Frame f, string id) where T : ActionBase { return (T)f.Controllers.Cast<Controller>().SelectMany(c => c.Actions).Single(a => a.Id == id); }

        // Runs the proposal's "Criar Análise Crítica" and opens the new review.
        static Window CriaAnalise(XafApplication app, Proposta p)
        {
            // The proposal opens in its own object space, and the action runs on that instance.
            Window w = Mostra(app, app.CreateObjectSpace(), p);
            Acao<SimpleAction>(w, "saCriaAnaliseCritica").DoExecute();
            // The new review's link is read from the proposal the action changed, and the review
            // opens in a fresh object space apart from the proposal's.
            return Mostra(app, app.CreateObjectSpace(), ((Proposta)w.View.CurrentObject).CodAnaliseCritica);
        }

        /// <summary>
        /// Depends on Mostra having created controls; before that the "Respostas" editor has no
        /// frame.
        /// </summary>
        static NestedFrame Lista(Window w) { return ((ListPropertyEditor)((DetailView)w.View).FindItem("Respostas")).Frame; }

        // Runs one of the answer list's actions on the rows 'quais' picks.
        static void Responde(Window w, string acao, Func<AnaliseCriticaResposta, bool> quais)
        {
            var lv = (ListView)Lista(w).View;
            // Selects the rows of the list's collection source that quais accepts; the list
            // actions apply to the selection.
            lv.Editor.SetSelection(lv.CollectionSource.List.Cast<AnaliseCriticaResposta>().Where(quais).ToList());
            Acao<SimpleAction>(Lista(w), acao).DoExecute();
        }

        // The bodies (base64 for these non-ASCII texts) of the messages the sink got for 'para', oldest first.
        string[] Mensagens(string para)
        {
            // Files are ordered by name for the oldest-first order, and only those containing "To:
            // " plus the address are kept. Each body starts after the first blank line: IndexOf
            // finds the CRLF CRLF that ends the headers, and + 4 skips it. The rest is
            // base64-decoded and read as UTF-8.
            return Directory.GetFiles(fixture.Mail.Folder, "*.eml").OrderBy(f => f).Select(File.ReadAllText).Where(m => m.Contains("To: " + para))
                .Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Substring(m.IndexOf("\r\n\r\n") + 4)))).ToArray();
        }

        [Fact]
        public void J57_AnalisePorVersaoComNumeroComum()
        {
            XafApplication app = Entra();
            Proposta v1 = NovaProposta(app);
            var a1 = (AnaliseCritica)CriaAnalise(app, v1).View.CurrentObject;
            IObjectSpace os = app.CreateObjectSpace();
            // The count runs over every active question in the database, so a review copies all
            // active questions, not only this test's.
            Assert.Equal(os.GetObjects<AnaliseCriticaPergunta>().Count(q => q.ConsAtivo.Abrev == "S"), a1.Respostas.Count);
            // The default carries over (Sim for question 0), question 1 stays unanswered, and
            // inactive question 3 has no row at all.
            Assert.Equal(new object[] { AnaliseCriticaTipoResposta.Sim, AnaliseCriticaTipoResposta.NaoRespondido, null }, new object[] { R(a1, 0).Resposta, R(a1, 1).Resposta, R(a1, 3) });
            Assert.True(a1.NumAnaliseCritica > 0 && a1.UltimaVersao && a1.Status == AnaliseCriticaStatus.Aguardando && a1.Registro.NomeLogin == eu.NomeLogin);
            // Once a proposal has a review, its create action is no longer active.
            Assert.False(Acao<SimpleAction>(Mostra(app, os, v1), "saCriaAnaliseCritica").Active);

            Proposta v2 = NovaProposta(app, v1);
            Window w2 = CriaAnalise(app, v2);
            var a2 = (AnaliseCritica)w2.View.CurrentObject;
            // The review of version 2 keeps the first review's number and takes VersaoNumero 2.
            Assert.Equal(new[] { a1.NumAnaliseCritica, 2 }, new[] { a2.NumAnaliseCritica, a2.VersaoNumero });
            // A fresh object space reads the stored flag; a1 is still the earlier, unrefreshed
            // instance.
            Assert.False(app.CreateObjectSpace().GetObject(a1).UltimaVersao);
            var versoes = Acao<SingleChoiceAction>(w2, "scaVersoesAnaliseCritica");
            // The versions action lists the newest first, captioned with the proposal numbers.
            Assert.Equal(new[] { v2.NumeroProposta, v1.NumeroProposta }, versoes.Items.Select(i => i.Caption));
            // Items[1] switches the window to version 1's review; Items[0] switches it back to
            // version 2 before the deletion below.
            versoes.DoExecute(versoes.Items[1]);
            Assert.Equal(1, ((AnaliseCritica)w2.View.CurrentObject).VersaoNumero);
            versoes.DoExecute(versoes.Items[0]);

            // Deleting the newest version gives the current proposal the previous one back. Deleted from its form opened
            // off the review list in the main window, the list shows again without it.
            Window main = app.ShowViewStrategy.ShowStartupWindow();
            IObjectSpace listaOs = app.CreateObjectSpace();
            ListView lista = app.CreateListView(listaOs, typeof(AnaliseCritica), true);
            main.SetView(lista);
            lista.CurrentObject = listaOs.GetObject(a2);
            // Opens a2's form inside the main window; the following delete runs on that form.
            main.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.DoExecute();
            main.GetController<DeleteObjectsViewController>().DeleteAction.DoExecute();
            // After deleting from the form, the main window shows the very same list instance
            // again.
            Assert.Same(lista, main.View);
            Assert.DoesNotContain(a2.CodAnaliseCritica, lista.CollectionSource.List.Cast<AnaliseCritica>().Select(a => a.CodAnaliseCritica));
            os = app.CreateObjectSpace();
            Assert.True(os.GetObject(a1).UltimaVersao);
            // The newest remaining review, a1, becomes the current review of v2's current
            // proposal, and v2 itself no longer points at a review.
            Assert.Equal(a1.CodAnaliseCritica, os.GetObject(v2).CodPropostaAtual.CodAnaliseCritica.CodAnaliseCritica);
            Assert.Null(os.GetObject(v2).CodAnaliseCritica);
            // Deleted from the list without being opened, a review takes its answers with it.
            lista.Editor.SetSelection(lista.CollectionSource.List.Cast<AnaliseCritica>().Where(a => a.CodAnaliseCritica == a1.CodAnaliseCritica).ToList());
            main.GetController<DeleteObjectsViewController>().DeleteAction.DoExecute();
            // The count is taken straight from the database, so answer rows left behind would show
            // regardless of any object cache.
            Assert.Equal(0L, fixture.Scalar("select count(*) from analisecriticaresposta where codanalisecritica = " + a1.CodAnaliseCritica));
        }

        [Fact]
        public void J58_J59_RespondeSelecaoEColoreAGrade()
        {
            XafApplication app = Entra();
            Window w = CriaAnalise(app, NovaProposta(app));
            var a = (AnaliseCritica)w.View.CurrentObject;
            // All rows become Não. The note dialog then applies to the rows still selected, which
            // are all of them.
            Responde(w, "saNao", r => true);
            Acao<SimpleAction>(Lista(w), "saObservacao").DoExecute();
            Window dialogo = app.ShowViewStrategy.LastShownWindow;
            ((UIAnaliseCriticaObservacao)dialogo.View.CurrentObject).ObservacaoLivre = "Sem acreditação";
            dialogo.GetController<DialogController>().AcceptAction.DoExecute();
            // Sim on question 0 keeps its note, while clearing question 1 resets both answer and
            // note to empty. Question 2 stays Não with the note.
            Responde(w, "saSim", r => r == R(a, 0));
            Responde(w, "saLimpar", r => r == R(a, 1));
            // Reading through a new object space shows that the list actions saved the answers
            // without an explicit save.
            AnaliseCritica salva = app.CreateObjectSpace().GetObject(a);
            Assert.Equal(new object[] { AnaliseCriticaTipoResposta.Sim, "Sem acreditação", AnaliseCriticaTipoResposta.NaoRespondido, "", AnaliseCriticaTipoResposta.Nao, "Sem acreditação", eu.NomeLogin },
                new object[] { R(salva, 0).Resposta, R(salva, 0).Observacao, R(salva, 1).Resposta, R(salva, 1).Observacao, R(salva, 2).Resposta, R(salva, 2).Observacao,
                    R(salva, 0).CodAnaliseCriticaPergunta.Registro.NomeLogin });

            // J59: the Win grid paints Sim rows green and Não rows coral.
            var grade = ((GridListEditor)((ListView)Lista(w).View).Editor).GridView;
            // Looks up the grid row that shows answer i and returns the background its row
            // appearance gives.
            Func<int, Color> cor = i => grade.GetRowAppearance(grade.FindRow(R(a, i))).BackColor;
            Assert.Equal(new[] { Color.LightGreen, Color.LightCoral }, new[] { cor(0), cor(2) });
            // The unanswered row gets neither answer colour.
            Assert.DoesNotContain(cor(1), new[] { Color.LightGreen, Color.LightCoral });

            // Answering only while the review waits; rows never open.
            Assert.True(Acao<SimpleAction>(Lista(w), "saSim").Enabled);
            Assert.False(Lista(w).GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.Enabled);
            // Changed only in memory: the list actions follow the status of the review in the
            // view, and nothing is saved.
            a.Status = AnaliseCriticaStatus.Reprovado;
            Assert.False(Acao<SimpleAction>(Lista(w), "saSim").Enabled || Acao<SimpleAction>(Lista(w), "saObservacao").Enabled);
        }

        /// <summary>
        /// Creates a template of type AnaliseCritica and points EMAILANALICRITICA_CODMODELO at its
        /// key. Config commits the same object space again.
        /// </summary>
        static void Modelo(XafApplication app, string corpo)
        {
            IObjectSpace os = app.CreateObjectSpace();
            var m = os.CreateObject<ModeloEmail>();
            m.Tipo = ModeloEmail.eTipo.AnaliseCritica; m.Corpo = corpo;
            os.CommitChanges();
            Config(os, "EMAILANALICRITICA_CODMODELO", m.CodModeloEmail);
        }

        [Fact]
        public void J60_AprovaReprovaERefazComEmail()
        {
            XafApplication app = Entra();
            Modelo(app, "<p>&lt;#NumProposta&gt; &lt;#StatusAnaliCrit&gt; <#StatusAnaliCrit> por <#UsuarioAnaliCrit> (<#UnidadeNegocio>)</p><#QuestionarioAC>");
            Proposta p = NovaProposta(app);
            Window w = CriaAnalise(app, p);
            var a = (AnaliseCritica)w.View.CurrentObject;
            SimpleAction aprova = Acao<SimpleAction>(w, "saAprovado");
            // Assert.Throws<Exception> needs exactly System.Exception, so the approve action must
            // throw that type when questions are unanswered.
            Assert.Equal("É necessário responder todas as perguntas da análise crítica.", Assert.Throws<Exception>(() => aprova.DoExecute()).Message);
            Responde(w, "saNao", r => true);
            // With every answer Não and no notes, rejecting is refused as well.
            Assert.Equal("É necessário informar uma observação para as respostas 'Não'.", Assert.Throws<Exception>(() => Acao<SimpleAction>(w, "saReprovado").DoExecute()).Message);
            // Neither refused action changed the stored status or sent mail.
            Assert.Equal(AnaliseCriticaStatus.Aguardando, app.CreateObjectSpace().GetObject(a).Status);
            Assert.Empty(Mensagens(eu.Email));

            Responde(w, "saSim", r => true);
            aprova.DoExecute();
            AnaliseCritica salva = app.CreateObjectSpace().GetObject(a);
            // The approval stores the status, the sent flag and the responding user, and hides the
            // approve action.
            Assert.True(salva.Status == AnaliseCriticaStatus.Aprovado && salva.EmailEnviado && salva.RegistroRespondeu.NomeLogin == eu.NomeLogin && !aprova.Active);
            string corpo = Mensagens(eu.Email).Single();
            Assert.StartsWith("<p>" + p.NumeroProposta + " <b><font color=\"red\">Aprovado</font></b> Aprovado por " + eu.Nome + " (" + eu.UN.Identificacao + ")</p>", corpo);
            Assert.Contains("<b>Prazo viável?</b><br>Sim. <br>", corpo);
            // The signature's CRLF becomes <br/>, placed after two </br> at the very end of the
            // body.
            Assert.EndsWith("</br></br>Lab Central<br/>Fone 1", corpo);

            // Redoing returns the review to Aguardando. The following reject needs no notes
            // because every answer is now Sim.
            Acao<SimpleAction>(w, "saRefazer").DoExecute();
            Assert.Equal(AnaliseCriticaStatus.Aguardando, app.CreateObjectSpace().GetObject(a).Status);
            Acao<SimpleAction>(w, "saReprovado").DoExecute();
            Assert.Equal(AnaliseCriticaStatus.Reprovado, app.CreateObjectSpace().GetObject(a).Status);
            // The rejection's message is the second one for this address.
            Assert.Contains("Reprovado", Mensagens(eu.Email)[1]);

            // A send that fails rolls the review back and offers to conclude it anyway (a new view: the settings are read anew).
            Acao<SimpleAction>(w, "saRefazer").DoExecute();
            // A new form in a new object space, opened before the port changes; per the existing
            // comment, the settings are read anew.
            Window form = Mostra(app, app.CreateObjectSpace(), a);
            aprova = Acao<SimpleAction>(form, "saAprovado");
            // Starting and stopping a listener on port 0 yields a loopback port that is free and
            // has nothing listening, so the send to it fails.
            var fechada = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            fechada.Start(); fechada.Stop();
            IObjectSpace os = app.CreateObjectSpace();
            // UNILIVE_PORT now points at the closed port. The finally block restores the mail
            // sink's port so later sends reach the sink again.
            Config(os, "UNILIVE_PORT", ((System.Net.IPEndPoint)fechada.LocalEndpoint).Port);
            try
            {
                // A reject answered No: the form shows the stored status.
                Acao<SimpleAction>(form, "saReprovado").DoExecute();
                app.ShowViewStrategy.LastShownWindow.GetController<DialogController>().CancelAction.DoExecute();
                Assert.Equal(AnaliseCriticaStatus.Aguardando, ((PropertyEditor)((DetailView)form.View).FindItem("Status")).ControlValue);
                // The review is back to Aguardando, so its answers can be changed again.
                Assert.True(Acao<SimpleAction>(Lista(form), "saSim").Enabled);
                // Answered Yes, the reject is concluded as rejected.
                Acao<SimpleAction>(form, "saReprovado").DoExecute();
                app.ShowViewStrategy.LastShownWindow.GetController<DialogController>().AcceptAction.DoExecute();
                Assert.Equal(AnaliseCriticaStatus.Reprovado, app.CreateObjectSpace().GetObject(a).Status);
                Acao<SimpleAction>(form, "saRefazer").DoExecute();
                // The approve runs while the port is still closed, and its prompt stays open after
                // the finally block restores the port.
                aprova.DoExecute();
            }
            finally { Config(os, "UNILIVE_PORT", fixture.Mail.Port); }
            // Until the prompt is answered, the failed send leaves the status rolled back.
            Assert.Equal(AnaliseCriticaStatus.Aguardando, app.CreateObjectSpace().GetObject(a).Status);
            Window dialogo = app.ShowViewStrategy.LastShownWindow;
            Assert.StartsWith("Não foi possível enviar o e-mail", ((UIMessageContainerObject)dialogo.View.CurrentObject).Mensagem);
            // Accepting the prompt concludes the approval without mail.
            dialogo.GetController<DialogController>().AcceptAction.DoExecute();
            Assert.Equal(AnaliseCriticaStatus.Aprovado, app.CreateObjectSpace().GetObject(a).Status);
            // Only the two earlier messages exist, so none of the failed sends reached the sink.
            Assert.Equal(2, Mensagens(eu.Email).Length);
        }

        [Fact]
        public void J61_VisualizaORelatorioDaProposta()
        {
            XafApplication app = Entra();
            Proposta p = NovaProposta(app), outra = NovaProposta(app);
            IObjectSpace os = app.CreateObjectSpace();
            // A report on Proposta becomes the proposal report through BELTATIA_OIDRELATPROPOSTA.
            // The preview holds only p's row although outra also exists, so the report is limited
            // to the review's proposal.
            var rel = os.CreateObject<BeltatiaRelat>();
            rel.ReportName = "Proposta"; rel.DataType = typeof(Proposta);
            os.CommitChanges();
            Config(os, "BELTATIA_OIDRELATPROPOSTA", rel.Oid);
            Acao<SimpleAction>(CriaAnalise(app, p), "VisualizarProposta").DoExecute();
            Assert.Equal(new[] { p.CodProposta }, ReportServiceController.LastPreview.Rows.Cast<Proposta>().Select(x => x.CodProposta));
        }

        [Fact]
        public void J62_ModeloDaPropostaComLinkDeAprovacaoEAssinatura()
        {
            XafApplication app = Entra();
            IObjectSpace os = app.CreateObjectSpace();
            // The approval link is built from this base address, followed by the query shown in
            // the expected body below.
            Config(os, "BELTATIA_URLAPROVACAO", "https://portal.example/aprovar");
            var m = os.CreateObject<ModeloEmail>();
            m.Corpo = "<p>&lt;#NomeContato&gt;: <#NumProposta> até <#ValProposta> <#LinkAprovacao></p><#Usuario>, <#CargoUsuario>";
            // The template form's Tags text lists the available tags, including the approval link.
            Assert.Contains("<#LinkAprovacao> - Link de aprovação", ((StaticText)((DetailView)Mostra(app, os, m).View).FindItem("Tags")).Text);

            // The proposal is brought into os, so the template and the proposal share the session
            // MontaEmail and EnviarEmail use.
            Proposta p = os.GetObject(NovaProposta(app));
            Contato c = p.Destinatario;
            var email = os.CreateObject<ContatoEmail>();
            // The contact's key in the address keeps the address unique; Mensagens filters by it.
            email.Email = "c" + c.CodContato + "@cliente.example"; c.Emails.Add(email); c.EmailPrincipal = email;
            // A finalized version is one of the two conditions for the link.
            p.VersaoStatus = StatusVersao.Finalizada;
            os.CommitChanges();
            Beltatia.EnviarEmail(m.MontaEmail((XPObjectSpace)os, p, c, "", ""), p.Session);
            // NomeContato gives the contact's name and ValProposta the validity date as
            // dd/MM/yyyy. The link carries proposal, contact and SecurityID as query values, with
            // & escaped as &amp;. Usuario and CargoUsuario give the user's name and post, and the
            // signature follows.
            Assert.Equal("<p>" + c.Nome + ": " + p.NumeroProposta + " até " + p.DataValidade.ToString("dd/MM/yyyy") + " <a href=\"https://portal.example/aprovar?proposta="
                + p.CodProposta + "&amp;contato=" + c.CodContato + "&amp;chave=" + p.SecurityID + "\">Aprovar a proposta " + p.NumeroProposta + "</a></p>"
                + eu.Nome + ", Analista</br></br>Lab Central<br/>Fone 1", Mensagens(email.Email).Single());

            // The link is only for a contact who approves, on a finalized version.
            p.VersaoStatus = StatusVersao.Parcial;
            // The body is built from the in-memory values, so the partial version, never
            // committed, already drops the link.
            Assert.DoesNotContain("<a href", m.MontaEmail((XPObjectSpace)os, p, c, "", "").Body);
            p.VersaoStatus = StatusVersao.Finalizada; c.AprovaProposta = false;
            Assert.DoesNotContain("<a href", m.MontaEmail((XPObjectSpace)os, p, c, "", "").Body);
        }
    }
}
