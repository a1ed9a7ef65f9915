/*
 * Exercises the registration rules for people and companies in the fixture's shared XAF
 * application. It covers validation by person type and registration kind, CPF and CNPJ check
 * digits and duplicates, duplicate warnings, replication into the supplier table, supply sectors,
 * holdings with branches, and follow-ups. All tests use the same application and database, so
 * names get a numeric suffix from Unico. Mostra puts a view in a window, Salva runs the standard
 * Save action, which validates before committing, and Quebra requires that save to fail and
 * returns the validation message for text checks.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class ClienteTests
    {
        readonly AppFixture fixture;
        public ClienteTests(AppFixture fixture) { this.fixture = fixture; }
        /// <summary>
        /// Seeded from the tick count so suffixes vary between runs. Unico pre-increments: with seq
        /// at 41234, Unico("Follow") returns "Follow 41235", and the next call returns "Follow
        /// 41236".
        /// </summary>
        static int seq = Environment.TickCount % 100000;
        static string Unico(string s) { return s + " " + (++seq); }

        internal static Window Mostra(XafApplication app, View view)
        {
            // Unlike the review tests' Mostra, no controls are created here; tests that need
            // nested frames call CreateControls themselves.
            Window w = app.CreateWindow(TemplateContext.View, null, false);
            w.SetView(view);
            return w;
        }

        internal static void Salva(Window w) { w.GetController<ModificationsController>().SaveAction.DoExecute(); }

        /// <summary>
        /// Assert.Throws fails the test when the save succeeds, so Quebra is only for saves
        /// expected to break a rule.
        /// </summary>
        static string Quebra(Window w) { return Assert.Throws<ValidationException>(() => Salva(w)).Message; }

        [Fact]
        public void J20_RegrasPorTipoDePessoaEStatusAtivo()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            var pessoa = os.CreateObject<Empresa>();
            pessoa.TpoPessoa = TipoPessoa.Fisica;
            pessoa.Cadastro = TipoCadastro.Definitivo;
            Window w = Mostra(app, app.CreateDetailView(os, pessoa));
            var dv = (DetailView)w.View;
            Assert.False(dv.FindItem("CNPJ").Visible);
            Assert.True(dv.FindItem("CPF").Visible);
            string erro = Quebra(w);
            // An individual needs name, surname, RG, branch of activity and address, but not a
            // trade name.
            foreach (string campo in new[] { "Nome", "Sobre Nome", "RG", "Ramo", "Endereco" }) Assert.Contains(campo, erro);
            Assert.DoesNotContain("Nome Fantasia", erro);
            pessoa.TpoPessoa = TipoPessoa.Juridica;
            // A mask with no digits still counts as an answer that is accepted only when Isento is
            // ticked.
            pessoa.InscrEstadual = "   .   .   ";
            pessoa.EMail = "contato@";
            // The malformed e-mail address is reported, while a home page with a hyphen and a path
            // is accepted.
            pessoa.HomePage = "https://www.lab-1.com.br/contato";
            Assert.False(dv.FindItem("Nome").Visible);
            erro = Quebra(w);
            foreach (string texto in new[] { "Nome Fantasia", "\"Inscr Estadual\" para ficar em banco é necessário marcar como Isento", "Email inválido" }) Assert.Contains(texto, erro);
            Assert.DoesNotContain("Endereço de internet inválido", erro);
            pessoa.InscrEstadualIsento = true;
            Assert.DoesNotContain("Isento", Quebra(w));
            // As Provisorio, the save succeeds even though required fields are still empty.
            pessoa.Cadastro = TipoCadastro.Provisorio;
            Salva(w);
            // Right after the first save the form shows the key the save gave.
            Assert.NotEqual(0, pessoa.CodBusinessPessoa);
            Assert.Equal(pessoa.CodBusinessPessoa, ((PropertyEditor)dv.FindItem("CodBusinessPessoa")).ControlValue);
            // The first save marks the registration active, and the stored status constant read
            // back has Abrev "A".
            Assert.True(pessoa.StatusCadastro);
            Assert.Equal("A", app.CreateObjectSpace().GetObject(pessoa).ConsStatus.Abrev);

            var canal = os.CreateObject<CanaldeVenda>();
            // A sales channel defaults to Juridica; its rules require a trade name but not a
            // branch of activity.
            Assert.Equal(TipoPessoa.Juridica, canal.TpoPessoa);
            erro = Quebra(Mostra(app, app.CreateDetailView(os, canal)));
            Assert.Contains("Nome Fantasia", erro);
            Assert.DoesNotContain("Ramo", erro);
            Assert.Equal(TipoPessoa.Juridica, os.CreateObject<UnidadeDeNegocio>().TpoPessoa);
        }

        /// <summary>
        /// Builds an unsaved company with the same name and trade name; cnpj may be null.
        /// </summary>
        static Empresa NovaEmpresa(IObjectSpace os, string nome, string cnpj)
        {
            var e = os.CreateObject<Empresa>();
            e.DescBusinessPessoa = nome; e.NomeFantasia = nome; e.CNPJ = cnpj;
            return e;
        }

        // The check-digit rule alone: a provisional company skips the declared rules.
        [Fact]
        public void J21_DigitosDeCpfECnpj()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            Empresa e = NovaEmpresa(os, Unico("Digitos"), "11.222.333/0001-82");
            Window w = Mostra(app, app.CreateDetailView(os, e));
            Assert.Contains("\"CNPJ\" Inválido", Quebra(w));
            e.CNPJ = "11.2A2.333/0001-81";
            Assert.Contains("\"CNPJ\" Inválido", Quebra(w));
            // Formatted digits, bare digits and the empty mask all pass, and each save commits the
            // company.
            foreach (string valido in new[] { "11.222.333/0001-81", "11222333000181", " .   .   /    -  " }) { e.CNPJ = valido; Salva(w); }
            e.TpoPessoa = TipoPessoa.Fisica;
            e.CNPJ = "123";
            foreach (string invalido in new[] { "529.982.247-24", "529.98A.247-25" }) { e.CPF = invalido; Assert.Contains("\"CPF\" Inválido", Quebra(w)); }
            e.CPF = "529.982.247-25"; Salva(w);
            e.TpoPessoa = TipoPessoa.ProdutorRural;
            // A rural producer is checked by CNPJ again, so "123" now fails.
            Assert.Contains("\"CNPJ\" Inválido", Quebra(w));
        }

        [Fact]
        public void J21_FornecedorComCpfRepetido()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            var primeiro = os.CreateObject<FornecedorDXAF>();
            primeiro.TpoPessoa = TipoPessoa.Fisica; primeiro.CPF = "111.444.777-35";
            // The first supplier is saved before the second is checked, so the repeated CPF is
            // found in the database.
            os.CommitChanges();
            var outro = os.CreateObject<FornecedorDXAF>();
            outro.TpoPessoa = TipoPessoa.Fisica; outro.CPF = "111.444.777-35"; outro.Cadastro = TipoCadastro.Definitivo;
            Window w = Mostra(app, app.CreateDetailView(os, outro));
            // The duplicate check applies only to a Definitivo registration; as Provisorio the
            // save still fails, but for other reasons.
            Assert.Contains("\"CPF\" já cadastrado.", Quebra(w));
            outro.Cadastro = TipoCadastro.Provisorio;
            Assert.DoesNotContain("já cadastrado", Quebra(w));
        }

        [Fact]
        public void J22_AvisoDeCnpjRepetidoECamposTravados()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            NovaEmpresa(os, Unico("Primeira"), "04.252.011/0001-10");
            Empresa e = NovaEmpresa(os, Unico("Segunda"), "11.444.777/0001-61");
            e.Cadastro = TipoCadastro.Definitivo;
            // Both companies are saved; the first one owns the CNPJ that is then repeated.
            os.CommitChanges();
            var avisos = new System.Collections.Generic.List<string>();
            // Collects the text of every window shown with a message object, so warnings are
            // counted without closing them.
            app.ShowViewStrategy.WindowShown += (s, a) =>
            {
                var m = a.Window.View.CurrentObject as UIMessageContainerObject;
                if (m != null) avisos.Add(m.Mensagem);
            };
            Window w = Mostra(app, app.CreateDetailView(os, e));
            var dv = (DetailView)w.View;
            // A saved Definitivo company locks its person type and registration kind.
            Assert.False(((PropertyEditor)dv.FindItem("TpoPessoa")).AllowEdit);
            Assert.False(((PropertyEditor)dv.FindItem("Cadastro")).AllowEdit);
            e.CNPJ = "04.252.011/0001-10";
            ((SimpleAction)w.GetController<VC_Empresa_DetailView>().Actions["saVlidaCNPJSemBloqueioCad"]).DoExecute();
            Assert.Single(avisos);
            // Setting the company's own saved CNPJ raises nothing; setting the first company's
            // CNPJ raises one more warning, two in all.
            foreach (string cnpj in new[] { "11.444.777/0001-61", "04.252.011/0001-10" }) e.CNPJ = cnpj;
            Assert.Equal(2, avisos.Count);
            Assert.Contains("Este CNPJ já está cadastrado", avisos[0]);
            e.Cadastro = TipoCadastro.Provisorio;
            // Switching back to Provisorio, in memory only, unlocks the person type.
            Assert.True(((PropertyEditor)dv.FindItem("TpoPessoa")).AllowEdit);
        }

        [Fact]
        public void J23_ClienteReplicadoComoFornecedorNoLims()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            // Sets both integration settings to the same value and commits. The finally block
            // turns them off again whatever the outcome.
            Action<string> cfg = valor =>
            {
                foreach (string p in new[] { "BELTATIA_CADASTROSDOUNIMASTER", "INTEGRACAO_BELTATIA" })
                {
                    CFGNetC c = os.GetObjectByKey<CFGNetC>(p) ?? os.CreateObject<CFGNetC>();
                    c.PARAMNETC = p; c.VALORNETC = valor;
                }
                os.CommitChanges();
            };
            cfg("S");
            try
            {
                Empresa e = NovaEmpresa(os, Unico("Replicada"), "11.222.333/0001-81");
                e.Endereco = ContatoEnderecoTests.NovoEndereco(os, "SP", "Campinas");
                e.Ramo = os.CreateObject<Ramoativ>();
                e.Ramo.DescRamoativ = "Química";
                Window w = Mostra(app, app.CreateDetailView(os, e));
                Assert.False(w.GetController<NewObjectViewController>().NewObjectAction.Enabled);
                // Two saves: the second, with the state registration set, must update the supplier
                // row rather than add one.
                Salva(w);
                e.InscrEstadual = "123";
                Salva(w);
                // string_agg joins all supplier rows for the company with ';', so this value means
                // exactly one row. The district, postcode and number parts are expected from the
                // address NovoEndereco builds.
                Assert.Equal(e.DescBusinessPessoa + "|11.222.333/0001-81|123|Química|Centro|Campinas|SP|13000-000|10",
                    fixture.Scalar("select string_agg(concat_ws('|', descfornecedor, cnpj, inscrestadual, descramoativ, descbairro, descmunicipio, abrevestado, cep, numero), ';')"
                        + " from fornecedor where codbusinesspessoa = " + e.CodBusinessPessoa));
            }
            finally { cfg("N"); }
        }

        [Fact]
        public void J24_SetorDeAbastecimentoDoCliente()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            Empresa e = NovaEmpresa(os, Unico("Setor"), null);
            os.CommitChanges();
            // Within this block IntegracaoUnilims is set to "S" by the AppSettings scope.
            using (new AppSettings("IntegracaoUnilims", "S"))
            {
                // With false, the lookup only finds an existing sector and returns null here. With
                // true, it creates one, and the later lookup with false returns the same key.
                Assert.Null(e.getSetorAbast(false));
                int setor = e.getSetorAbast(true).Value;
                Assert.Equal(setor, e.getSetorAbast(false));
                Window w = Mostra(app, app.CreateDetailView(os, e));
                e.DescBusinessPessoa = Unico("Renomeada com um nome comprido de mais de cinquenta letras");
                Salva(w);
                // The sector description follows the renamed company, cut to its first 50
                // characters.
                Assert.Equal(e.DescBusinessPessoa.Substring(0, 50), fixture.Scalar("select s.descsetorabast from setorabast s join setorabastclienteub c"
                    + " on c.codsetorabast = s.codsetorabast where c.codbusinesspessoa = " + e.CodBusinessPessoa));
            }
        }

        [Fact]
        public void J25_HoldingEFiliais()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            Empresa holding = NovaEmpresa(os, Unico("Holding"), null), filial = NovaEmpresa(os, Unico("Filial"), null);
            filial.Holding = holding;
            Empresa fisica = NovaEmpresa(os, Unico("Fisica"), null);
            fisica.TpoPessoa = TipoPessoa.Fisica;
            os.CommitChanges();
            // Every view shares os, and CreateControls makes the nested "Filiais" frame available.
            Func<Empresa, DetailView> abre = emp =>
            {
                var dv = (DetailView)Mostra(app, app.CreateDetailView(os, emp)).View;
                dv.CreateControls();
                return dv;
            };
            DetailView dvFilial = abre(filial), dvHolding = abre(holding);
            // Only the company that has a holding shows the Holding field.
            Assert.True(dvFilial.FindItem("Holding").Visible);
            Assert.False(dvHolding.FindItem("Holding").Visible);
            LinkUnlinkController link = ((ListPropertyEditor)dvFilial.FindItem("Filiais")).Frame.GetController<LinkUnlinkController>();
            // A branch that already has a holding cannot take branches; the tooltip text explains
            // the disabled unlink.
            Assert.False(link.LinkAction.Enabled);
            Assert.Equal("Desabilitado pois esta empresa já possui Holding", link.UnlinkAction.ToolTip);
            link = ((ListPropertyEditor)dvHolding.FindItem("Filiais")).Frame.GetController<LinkUnlinkController>();
            Assert.True(link.LinkAction.Enabled);
            Window popup = link.LinkAction.ShowPopupWindow();
            var oferecidas = ((ListView)popup.View).CollectionSource.List.Cast<BeltatiaPessoa>().ToList();
            Assert.Contains(oferecidas, p => p.CodBusinessPessoa == holding.CodBusinessPessoa);
            // The link popup offers companies only. It leaves out the branch that already has a
            // holding and the individual, while the holding itself is still listed.
            Assert.DoesNotContain(oferecidas, p => p.CodBusinessPessoa == filial.CodBusinessPessoa || p.CodBusinessPessoa == fisica.CodBusinessPessoa || !(p is Empresa));
        }

        [Fact]
        public void J27_FollowsDeEmpresas()
        {
            XafApplication app = fixture.Application;
            IObjectSpace os = app.CreateObjectSpace();
            Empresa[] empresas = { NovaEmpresa(os, Unico("Follow"), null), NovaEmpresa(os, Unico("Follow"), null) };
            os.CreateObject<CategoriaFollow>().DescCategoriaFollow = "Visita";
            os.CommitChanges();
            var data = new DateTime(2030, 5, 6);
            Func<IObjectSpace, Empresa, int> follows = (o, emp) => o.GetObject(emp).Follows.Count(f => f.DataFollow == data && f.DescEmpresaFollow == "Ligar" && f.CodCategoriaFollow.DescCategoriaFollow == "Visita");
            // Fills the follow shown in the popup and accepts it. The category is fetched from the
            // popup's own object space because the follow lives there.
            Action<Window> preenche = popup =>
            {
                var modelo = (EmpresaFollow)popup.View.CurrentObject;
                modelo.DescEmpresaFollow = "Ligar"; modelo.DataFollow = data;
                modelo.CodCategoriaFollow = popup.View.ObjectSpace.FindObject<CategoriaFollow>(CriteriaOperator.Parse("DescCategoriaFollow = 'Visita'"));
                popup.GetController<DialogController>().AcceptAction.DoExecute();
            };

            // From the company list: one follow for each selected company.
            ListView empresasLv = app.CreateListView(os, typeof(Empresa), true);
            Window w = Mostra(app, empresasLv);
            var criar = (SimpleAction)w.GetController<VC_Empresa_ListView>().Actions["saEmpresaCriarFollow"];
            empresasLv.Editor.SetSelection(new object[0]);
            // With nothing selected, the create action is disabled.
            Assert.False(criar.Enabled);
            empresasLv.Editor.SetSelection(empresasLv.CollectionSource.List.Cast<Empresa>().Where(x => empresas.Contains(x)).ToList());
            criar.DoExecute();
            preenche(app.ShowViewStrategy.LastShownWindow);
            Assert.Equal(new[] { 1, 1 }, empresas.Select(x => follows(app.CreateObjectSpace(), x)));

            // From the follow list: pick the companies, then fill the follow.
            ListView followsLv = app.CreateListView(os, typeof(EmpresaFollow), true);
            w = Mostra(app, followsLv);
            ((SimpleAction)w.GetController<VC_EmpresaFollow_ListView>().Actions["saCriarFollow"]).DoExecute();
            var lista = (ListView)app.ShowViewStrategy.LastShownWindow.View;
            lista.Editor.SetSelection(lista.CollectionSource.List.Cast<Empresa>().Where(x => x.DescBusinessPessoa == empresas[1].DescBusinessPessoa).ToList());
            app.ShowViewStrategy.LastShownWindow.GetController<DialogController>().AcceptAction.DoExecute();
            preenche(app.ShowViewStrategy.LastShownWindow);
            Assert.Equal(new[] { 1, 2 }, empresas.Select(x => follows(app.CreateObjectSpace(), x)));
            Assert.Equal(3L, fixture.Scalar("select count(*) from empresafollow where descempresafollow = 'Ligar'"));

            // Move the selected follows to yesterday: overdue, painted light coral.
            followsLv.CollectionSource.Reload();
            Func<EmpresaFollow, bool> meu = f => empresas.Any(x => x.CodBusinessPessoa == f.CodEmpresa.CodBusinessPessoa);
            var meus = followsLv.CollectionSource.List.Cast<EmpresaFollow>().Where(meu).ToList();
            followsLv.Editor.SetSelection(meus);
            ((ParametrizedAction)w.GetController<VC_EmpresaFollow_ListView>().Actions["paEmpresaFollowMoverPara"]).DoExecute(DateTime.Today.AddDays(-1));
            Assert.Equal(3, app.CreateObjectSpace().GetObjects<EmpresaFollow>(CriteriaOperator.Parse("DataFollow = ?", DateTime.Today.AddDays(-1))).Count(meu));
            var cor = w.GetController<DevExpress.ExpressApp.ConditionalAppearance.AppearanceController>();
            Assert.Equal(System.Drawing.Color.LightCoral, cor.GetCellAppearance("DataFollow", meus[0]).BackColor);
            meus[0].Reconhecido = true;
            // Marking the follow as acknowledged, in memory only, removes the overdue colour.
            Assert.Null(cor.GetCellAppearance("DataFollow", meus[0]).BackColor);
        }
    }
}
