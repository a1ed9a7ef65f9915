/*
 * Drives contact and address forms through real windows, controllers and object spaces against the
 * test database, then checks the results both on the objects and with raw SQL counts. AppFixture
 * is shared by every class in the "app" collection. It hands out either its shared Application or
 * a fresh one from CreateApplication, which the tests use when they must log on.
 * ClienteTests.Mostra opens a view in a window and returns it, and ClienteTests.Salva saves that
 * window; all broken validation rules come back in one ValidationException. The address tests get
 * the VC_DXAF_Endereco_DetailView actions through Edita. Uf finds a state by its Sigla or creates
 * it, so repeated runs reuse the same state row.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace BeltaTia.Tests
{
    /// <summary>
    /// xUnit injects one AppFixture into every class of the "app" collection, and tests in that
    /// collection never run in parallel with each other.
    /// </summary>
    [Collection("app")]
    public class ContatoEnderecoTests
    {
        readonly AppFixture fixture;
        public ContatoEnderecoTests(AppFixture fixture) { this.fixture = fixture; }

        // An address typed as new city, district and street of the given state (country "BR" made when missing).
        internal static DXAF_Endereco NovoEndereco(IObjectSpace os, string uf, string cidade)
        {
            var e = os.CreateObject<DXAF_Endereco>();
            // Uf only adds the state to the object space; it is committed whenever the caller
            // commits.
            e.CodUF = Uf(os, uf);
            e.CriarMunicipio = true; e.DescMunicipio = cidade;
            e.CriarBairro = true; e.DescBairro = "Centro";
            e.CriarLogra = true; e.DescLogra = "das Flores";
            e.Numero = 10; e.Cep = "13000-000";
            return e;
        }

        /// <summary>
        /// A new contact opened outside any proposal hides the company field, collects every
        /// validation message at once, and becomes read-only in name and undeletable once saved;
        /// opened while the main window shows a proposal, it takes that proposal and must pick a
        /// company.
        /// </summary>
        [Fact]
        public void J26_ContatosTelefonesEmailsEPropostaDaJanelaPrincipal()
        {
            XafApplication app = fixture.CreateApplication();
            // Logon must come before ShowStartupWindow; the main window it returns is later given
            // the proposal view.
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = "Administrador", Password = "admin" });
            Window main = app.ShowViewStrategy.ShowStartupWindow();
            IObjectSpace os = app.CreateObjectSpace();
            var contato = os.CreateObject<Contato>();
            Window w = ClienteTests.Mostra(app, app.CreateDetailView(os, contato));
            var dv = (DetailView)w.View;
            // No proposal is shown yet, so the company selector stays hidden.
            Assert.False(dv.FindItem("CodBusinessPessoa").Visible);
            var email = os.CreateObject<ContatoEmail>();
            email.Email = "ana@";
            // Assigning the "_Novo" setters also adds the object to the matching collection, which
            // the two Single checks below prove.
            contato.EmailPrincipal_Novo = email;
            contato.TelefonePrincipal_Novo = os.CreateObject<ContatoTelefone>();
            Assert.Same(email, contato.Emails.Single());
            Assert.Same(contato.TelefonePrincipal, contato.Telefones.Single());
            // The name is missing and the email has no domain, so both messages appear in one
            // exception; the company rule does not fire without a proposal.
            string erro = Assert.Throws<ValidationException>(() => ClienteTests.Salva(w)).Message;
            Assert.Contains("É necessário preecher o nome do contato", erro);
            Assert.Contains("Email inválido", erro);
            Assert.DoesNotContain("empresa", erro);
            contato.DescContato = "Ana";
            email.Email = "ana@lab.com.br";
            contato.AutorizadoInternet = true;
            ClienteTests.Salva(w);
            // Once saved, the contact name can no longer be edited and deletion is disabled.
            Assert.False(((PropertyEditor)dv.FindItem("DescContato")).AllowEdit);
            Assert.False(w.GetController<DeleteObjectsViewController>().DeleteAction.Enabled);
            // In the contact list, the birthday left empty shows an empty cell.
            ListView contatos = app.CreateListView(app.CreateObjectSpace(), typeof(Contato), true);
            ClienteTests.Mostra(app, contatos);
            GridView g = ((GridListEditor)contatos.Editor).GridView;
            // The list holds every contact, so the row is located by CodContato; Single fails if
            // the contact is missing or appears twice.
            Assert.Equal("", g.GetRowCellDisplayText(Enumerable.Range(0, g.RowCount).Single(i => ((Contato)g.GetRow(i)).CodContato == contato.CodContato), g.Columns["Aniversario"]));

            IObjectSpace osProposta = app.CreateObjectSpace();
            Empresa solicitante = osProposta.CreateObject<Empresa>(), contratante = osProposta.CreateObject<Empresa>();
            // The companies are committed before the proposal refers to them.
            osProposta.CommitChanges();
            var proposta = osProposta.CreateObject<Proposta>();
            proposta.CodEmpresaSolicit = solicitante;
            proposta.CodEmpresaContr = contratante;
            // With the proposal detail in the main window, a contact created afterwards picks that
            // proposal up.
            main.SetView(app.CreateDetailView(osProposta, proposta));
            var novo = os.CreateObject<Contato>();
            novo.DescContato = "Bia";
            w = ClienteTests.Mostra(app, app.CreateDetailView(os, novo));
            // The contact lives in the contact object space, yet CodProposta is the very instance
            // shown in the main window.
            Assert.Same(proposta, novo.CodProposta);
            Assert.True(((DetailView)w.View).FindItem("CodBusinessPessoa").Visible);
            // The companies of the proposal are listed in this order: requesting company first,
            // then contracting company.
            Assert.Equal(new[] { solicitante, contratante }, novo.EmpresasProposta);
            // The name is filled, so only the company rule remains broken.
            Assert.Contains("É necessário selecionar a empresa", Assert.Throws<ValidationException>(() => ClienteTests.Salva(w)).Message);
        }

        /// <summary>
        /// A state is looked up by Sigla; if none is found, a new one is created. Its description
        /// is always overwritten, so "MG" gives "Estado MG".
        /// </summary>
        static Cep_UFs Uf(IObjectSpace os, string sigla)
        {
            Cep_UFs uf = os.FindObject<Cep_UFs>(CriteriaOperator.Parse("Sigla = ?", sigla)) ?? os.CreateObject<Cep_UFs>();
            uf.Sigla = sigla; uf.Descricao = "Estado " + sigla;
            return uf;
        }

        /// <summary>
        /// The new address is shown in its own window. The controller is fetched once, but acao
        /// looks its action up by id on every call, so each check reads the current Active state.
        /// </summary>
        Window Edita(XafApplication app, IObjectSpace os, out DXAF_Endereco end, out Func<string, ActionBase> acao)
        {
            end = os.CreateObject<DXAF_Endereco>();
            Window w = ClienteTests.Mostra(app, app.CreateDetailView(os, end));
            var c = w.GetController<VC_DXAF_Endereco_DetailView>();
            acao = id => c.Actions[id];
            return w;
        }

        [Fact]
        public void J28_EnderecoCriaOuSelecionaCidadeBairroERua()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            // A street type abbreviated "R" must exist; the saved street is later expected to read
            // "R da Bahia".
            if (os.FindObject<TpoLogra>(CriteriaOperator.Parse("AbrevTpoLogra = 'R'")) == null) os.CreateObject<TpoLogra>().AbrevTpoLogra = "R";
            Cep_UFs uf = Uf(os, "MG");
            // Eight hex characters make the city name unique per run, so the SQL counts below see
            // only this run's rows.
            string cidade = "Cidade " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // This locality is used only by the second address, which picks the city from the list
            // instead of typing it.
            os.CreateObject<Cep_Localidades>().Descricao = cidade;
            os.CommitChanges();
            DXAF_Endereco end;
            Func<string, ActionBase> acao;
            Window w = Edita(app, os, out end, out acao);
            // The new-municipality action needs a state and stays inactive until one is set.
            Assert.False(acao("saNovoMunicipio").Active);
            end.CodUF = uf;
            Assert.True(acao("saNovoMunicipio").Active);
            Assert.False(acao("saSelecMunicipio").Active);
            ((SimpleAction)acao("saNovoMunicipio")).DoExecute();
            Assert.False(acao("saNovoMunicipio").Active);
            Assert.True(acao("saSelecMunicipio").Active);
            end.DescMunicipio = cidade;
            end.DescBairro = "Savassi";
            ((SimpleAction)acao("saNovoLogra")).DoExecute();
            end.DescLogra = "da Bahia";
            ClienteTests.Salva(w);
            ((DetailView)w.View).ViewEditMode = ViewEditMode.View;
            Assert.False(acao("saSelecMunicipio").Active);

            // A fresh object space reads the address back from the database instead of from the
            // editing session.
            DXAF_Endereco salvo = app.CreateObjectSpace().GetObject(end);
            Assert.Equal("R da Bahia", salvo.CodLogra.LograCompleto);
            // The chain runs from the district to its municipality, then to the municipality's
            // state, while the country comes through the address's own state.
            Assert.Equal("Savassi " + cidade + " MG BR", string.Join(" ", salvo.CodBairro.DescBairro, salvo.CodBairro.CodMunicipio.DescMunicipio,
                salvo.CodBairro.CodMunicipio.CodEstado.AbrevEstado, salvo.CodEstado.CodPais.AbrevPais));

            // On the company form, "Endereco" opens the address form of a new address: OK refuses it empty and keeps it once filled.
            IObjectSpace formOs = app.CreateObjectSpace();
            var empresa = formOs.CreateObject<Empresa>();
            DetailView form = app.CreateDetailView(formOs, empresa);
            ((DevExpress.ExpressApp.Win.Editors.ObjectPropertyEditor)form.FindItem("Endereco")).ShowObject(ClienteTests.Mostra(app, form));
            Window popup = app.ShowViewStrategy.LastShownWindow;
            var novo = (DXAF_Endereco)popup.View.CurrentObject;
            // An empty address fails validation, so OK is refused.
            Assert.Throws<ValidationException>(() => popup.GetController<DialogController>().AcceptAction.DoExecute());
            // PreencheCEP copies the saved address's fields onto the new one.
            novo.PreencheCEP(salvo);
            popup.GetController<DialogController>().AcceptAction.DoExecute();
            Assert.Equal("R da Bahia", empresa.Endereco.CodLogra.LograCompleto);

            // The same city picked from the list and a new district: the city is found, not made again.
            w = Edita(app, os, out end, out acao);
            end.CodUF = uf;
            // Picking the locality fills DescMunicipio with its name.
            end.CodLocalidade = os.FindObject<Cep_Localidades>(CriteriaOperator.Parse("Descricao = ?", cidade));
            Assert.Equal(cidade, end.DescMunicipio);
            ((SimpleAction)acao("saNovoBairro")).DoExecute();
            end.DescBairro = "Lourdes";
            end.CodLogra = os.GetObject(salvo.CodLogra);
            ClienteTests.Salva(w);
            // Only one municipality has this name, so the picked city matched the one created
            // earlier. Its two districts are the first and second addresses' districts.
            Assert.Equal(1L, fixture.Scalar("select count(*) from municipio where descmunicipio = '" + cidade + "'"));
            Assert.Equal(2L, fixture.Scalar("select count(*) from bairro b join municipio m on m.codmunicipio = b.codmunicipio where m.descmunicipio = '" + cidade + "'"));
            // Clearing the state also clears the locality and the district that depend on it.
            end.CodUF = null;
            Assert.Null(end.CodLocalidade);
            Assert.Null(end.CodBairro);
        }

        [Fact]
        public void J29_BuscaDeCep()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            Uf(os, "SP");
            // The low 24 bits of TickCount give a non-negative start for CodLogradouro keys that
            // differs between runs.
            int chave = Environment.TickCount & 0xFFFFFF;
            // Each entry is "CEP|street"; two entries share one CEP so that a search returns a
            // list to choose from.
            foreach (var c in new[] { "01001000|da Sé", "01002000|Direita", "01002000|Quintino Bocaiúva" })
            {
                var v = os.CreateObject<VCEP>();
                v.CodLogradouro = chave++; v.CEP = c.Split('|')[0]; v.Logradouro = c.Split('|')[1];
                // chave has already been incremented here. With a start of 5000, the first row
                // gets key 5000 and abbreviation "Pç1".
                v.SiglaUF = "SP"; v.Localidade = "São Paulo"; v.Bairro = "Sé"; v.TipoLogradouro = "Praça"; v.AbrevTipoLogradouro = "Pç" + chave % 1000;
            }
            os.CommitChanges();
            DXAF_Endereco end;
            Func<string, ActionBase> acao;
            Window w = Edita(app, os, out end, out acao);
            var busca = (ParametrizedAction)acao("saBuscarCEP_PopupAction");
            // A badly shaped CEP and an unknown CEP fail with different messages; digits with or
            // without a hyphen are accepted.
            Assert.Equal("CEP inválido", Assert.Throws<Exception>(() => busca.DoExecute("0100-1000")).Message);
            Assert.Equal("CEP não encontrado", Assert.Throws<Exception>(() => busca.DoExecute("99999-999")).Message);
            busca.DoExecute("01001-000");
            // A single match fills the address directly, and the CEP is stored with a hyphen.
            Assert.Equal(new[] { "SP", "São Paulo", "Sé", "da Sé", "01001-000", "Praça" },
                new[] { end.CodEstado.AbrevEstado, end.DescMunicipio, end.DescBairro, end.DescLogra, end.Cep, end.CodTpoLogra.DescTpoLogra });
            // Two matches open a list; the focused row is taken when the dialog is accepted.
            busca.DoExecute("01002000");
            var lista = (ListView)app.ShowViewStrategy.LastShownWindow.View;
            Assert.Equal(2, lista.CollectionSource.List.Count);
            lista.Editor.FocusedObject = lista.CollectionSource.List.Cast<VCEP>().Single(v => v.Logradouro == "Quintino Bocaiúva");
            app.ShowViewStrategy.LastShownWindow.GetController<DialogController>().AcceptAction.DoExecute();
            Assert.Equal("Quintino Bocaiúva", end.DescLogra);
            Assert.Equal("01002-000", end.Cep);

            // On the saved address, a CEP of another city files its district under that city.
            var outra = os.CreateObject<VCEP>();
            // After the loop chave is one past the last key used; a start of 5000 leaves 5003,
            // which is free.
            outra.CodLogradouro = chave; outra.CEP = "13025001"; outra.Logradouro = "Guilherme da Silva";
            outra.SiglaUF = "SP"; outra.Localidade = "Campinas"; outra.Bairro = "Cambuí"; outra.TipoLogradouro = "Rua"; outra.AbrevTipoLogradouro = "R";
            // The address is saved first, so the search below changes a stored address.
            ClienteTests.Salva(w);
            busca.DoExecute("13025-001");
            ClienteTests.Salva(w);
            Assert.Equal("Cambuí Campinas", end.CodBairro.DescBairro + " " + end.CodBairro.CodMunicipio.DescMunicipio);

            // The saved address read by a form, a CEP of another state picked on its nested copy (a company's "..."), saved: that state.
            var bahia = os.CreateObject<VCEP>();
            bahia.CodLogradouro = chave + 1; bahia.CEP = "40060001"; bahia.Logradouro = "Chile";
            bahia.SiglaUF = "BA"; bahia.Localidade = "Salvador"; bahia.Bairro = "Centro"; bahia.TipoLogradouro = "Rua"; bahia.AbrevTipoLogradouro = "R";
            // The BA state must exist before the CEP of that state can be applied.
            Uf(os, "BA");
            os.CommitChanges();
            IObjectSpace form = app.CreateObjectSpace();
            DXAF_Endereco salvo = form.GetObject(end);
            Assert.Equal("SP", salvo.CodUF.Sigla);
            // The change is made in a nested object space. It reaches the database only after the
            // nested commit and then the parent's commit, in that order.
            IObjectSpace copia = form.CreateNestedObjectSpace();
            copia.GetObject(salvo).PreencheCEP(copia.GetObject(bahia));
            copia.CommitChanges();
            form.CommitChanges();
            Assert.Equal("Salvador BA", salvo.CodBairro.CodMunicipio.DescMunicipio + " " + salvo.CodEstado.AbrevEstado);
        }

        /// <summary>
        /// The stored user email is returned normally. Under the integration setting, logging on
        /// reads the email from the linked pessoa row instead.
        /// </summary>
        [Fact]
        public void J16_EmailDoUsuarioLidoDoLims()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var usuario = os.CreateObject<Usuario>();
            usuario.NomeLogin = "lims" + Guid.NewGuid().ToString("N");
            usuario.SetPassword("x");
            usuario.Email = "guardado@lab.br";
            os.CommitChanges();
            // Raw SQL creates a pessoa row keyed by the user's Registro and links the user to it.
            // Without the setting, Email still returns the stored value.
            fixture.Scalar("insert into pessoa (codpessoa, email) values (" + usuario.Registro + ", 'lims@lab.br'); update usuario set codpessoa = registro where registro = " + usuario.Registro);
            Assert.Equal("guardado@lab.br", app.CreateObjectSpace().GetObject(usuario).Email);
            // Saved and closed from the user list of the main window, whose cells were all read: the list shows stored users only.
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = "Administrador", Password = "admin" });
            Window main = app.ShowViewStrategy.ShowStartupWindow();
            IObjectSpace listaOs = app.CreateObjectSpace();
            ListView lista = app.CreateListView(listaOs, typeof(Usuario), true);
            main.SetView(lista);
            GridView g = ((GridListEditor)lista.Editor).GridView;
            // For every grid row, every cell's display text is read and the row's Registro is
            // returned. A 0 would mean a row for an unsaved user.
            Func<int[]> linhas = () => Enumerable.Range(0, g.RowCount).Select(i => { foreach (var c in g.Columns) g.GetRowCellDisplayText(i, c); return ((Usuario)g.GetRow(i)).Registro; }).ToArray();
            linhas();
            lista.CurrentObject = listaOs.GetObject(usuario);
            // The user's detail view is opened from the list; Save and Close then returns the main
            // window to the list.
            main.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.DoExecute();
            main.GetController<ModificationsController>().SaveAndCloseAction.DoExecute();
            Assert.Same(lista, main.View);
            Assert.DoesNotContain(0, linhas());
            // AppSettings turns the setting on only inside this block. Logon succeeds even with a
            // password other than the one given to SetPassword.
            using (new AppSettings("IntegracaoUnilims", "S"))
            {
                app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = usuario.NomeLogin, Password = "outra" });
                Assert.Equal("lims@lab.br", ((Usuario)SecuritySystem.CurrentUser).Email);
            }
        }
    }
}
