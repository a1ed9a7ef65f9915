/*
 * Tests for commercial products, driven through the shared XAF application the way a user would
 * work. The products covered are the folder tree, analysis products, packages and generic
 * products, along with their prices and unit taxes. Each test opens a list or detail view in a
 * window with Show, so that the window's controllers are active. It then works through those
 * controllers' actions and checks the result in a fresh object space or with SQL sent through
 * fixture.Scalar. Analysis builds an analysis with two methods, commits them, and only then
 * inserts their link rows by SQL, because those rows need the keys assigned on save. U and Next
 * keep names and keys from colliding with rows left by earlier runs.
 */
using System;
using System.Globalization;
using System.Linq;
using BeltaTia.Module;
using BeltaTia.Module.Win;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Web;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Validation;
using Xunit;

namespace BeltaTia.Tests
{
    /// <summary>
    /// xUnit shares the "app" collection fixture and runs the tests of that collection one after
    /// another, so every test here works on the same application instance and database.
    /// </summary>
    [Collection("app")]
    public class ProductTests
    {
        /// <summary>
        /// Kept for Scalar (raw SQL) and CreateApplication (a second start used by
        /// LogonInUnitWithTaxes).
        /// </summary>
        readonly AppFixture fixture;
        readonly XafApplication app;
        public ProductTests(AppFixture fixture) { this.fixture = fixture; app = fixture.Application; }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID ("N" format has no hyphens), so U("A")
        /// gives "A" followed by 8 hex characters and unique-name rules pass on every run.
        /// </summary>
        static string U(string s) { return s + Guid.NewGuid().ToString("N").Substring(0, 8); }
        /// <summary>
        /// Invariant culture keeps decimals in SQL text with a '.' separator, e.g. 0.5m becomes
        /// "0.5" and never "0,5" under a Portuguese culture.
        /// </summary>
        static string N(object v) { return Convert.ToString(v, CultureInfo.InvariantCulture); }
        /// <summary>
        /// A non-main window with no explicit controller list; SetView activates the window's
        /// controllers for the view, which the tests then fetch with GetController.
        /// </summary>
        Window Show(View view) { Window w = app.CreateWindow(TemplateContext.View, null, false); w.SetView(view); return w; }
        /// <summary>
        /// Gives the list its own object space and hands it back, so objects created in os are the
        /// ones the list shows.
        /// </summary>
        ListView List<T>(out IObjectSpace os) { os = app.CreateObjectSpace(); return app.CreateListView(os, typeof(T), true); }

        static decimal Next<T>(IObjectSpace os, string key)
        {
            // Max is evaluated in the database, so objects created but not yet committed are not
            // counted; a null Max (no rows) becomes 0 through Convert.ToDecimal, giving 1.
            return Convert.ToDecimal(((XPObjectSpace)os).Session.Evaluate<T>(CriteriaOperator.Parse("Max(" + key + ")"), null)) + 1;
        }

        // An analysis with an active and an inactive method in the LIMS links (limits 1 to 5 mg/L on the active one).
        ANALISE Analysis(IObjectSpace os, out METODO active, out METODO inactive)
        {
            // The analysis key CODANALI is read only after the commit below, so it is assigned on
            // save.
            var a = os.CreateObject<ANALISE>(); a.DESCANALI = U("Chumbo");
            // One lookup serves both methods: nothing is committed yet, so a second Next call
            // would return the same value and the two CODMET keys would clash.
            decimal next = Next<METODO>(os, "CODMET");
            active = os.CreateObject<METODO>(); active.CODMET = next; active.DESCRICAO = "ICP"; active.NUMMETODO = U("M");
            inactive = os.CreateObject<METODO>(); inactive.CODMET = next + 1; inactive.DESCRICAO = "AA";
            // Two group-44 constants, "A" and "I"; their keys go into consstatusim and mark the
            // first link row as active and the second as inactive.
            var on = os.CreateObject<Constantes>(); on.GruConsts = 44; on.Abrev = "A";
            var off = os.CreateObject<Constantes>(); off.GruConsts = 44; off.Abrev = "I";
            // The commit comes before the SQL so that CODANALI, CODMET and CodConst exist as
            // database rows the inserted links can refer to.
            os.CommitChanges();
            // The active link carries limits 1 to 5 in mg/L, which J32 later reads back in Detalhe
            // as "(1 a 5 mg/L)"; the inactive link has no limits and no unit.
            fixture.Scalar("insert into analimetodo (codanali, codmet, minmetodo, maxmetodo, unideng, consstatusim) values (" + N(a.CODANALI) + ", "
                + N(active.CODMET) + ", 1, 5, 'mg/L', " + on.CodConst + "), (" + N(a.CODANALI) + ", " + N(inactive.CODMET) + ", null, null, null, " + off.CodConst + ")");
            return a;
        }

        OBJComercialAnalise Product(IObjectSpace os, ANALISE a, METODO m)
        {
            // Not committed: each caller decides when, and some tests add rule-breaking duplicates
            // before committing.
            var p = os.CreateObject<OBJComercialAnalise>(); p.Analise = a; p.Metodo = m;
            return p;
        }

        [Fact]
        public void J30_FolderTreeRefusesLoopsAllowsNewOnFoldersOnlyAndDeletesContents()
        {
            IObjectSpace os;
            ListView list = List<OBJComercial>(out os);
            Window w = Show(list);
            // Each level is committed before the next refers to it as parent, so the three objects
            // are saved in order.
            var a = os.CreateObject<OBJComercialPasta>(); a.DescPasta = U("A"); os.CommitChanges();
            var b = os.CreateObject<OBJComercialPasta>(); b.DescPasta = "B"; b.CodOBJComercialPai = a; os.CommitChanges();
            var g = os.CreateObject<OBJComercialGenerico>(); g.Nome = U("G"); g.CodOBJComercialPai = b; os.CommitChanges();
            Assert.True(g.Ativo);
            // The path joins descriptions from the root with backslashes: for A = "A1b2c3d4" and G
            // = "G5e6f7a8" it is "A1b2c3d4\B\G5e6f7a8".
            Assert.Equal(a.DescPasta + @"\B\" + g.Nome, g.Caminho);
            a.CodOBJComercialPai = b;
            // Making A a child of its own child B closes the loop A → B → A, and the commit is
            // refused with a "Referência circular" validation error.
            Assert.Contains("Referência circular", Assert.Throws<ValidationException>(() => os.CommitChanges()).Message);
            // Undoes the loop in os; otherwise the invalid change would stay pending and the
            // delete below would hit the same error.
            a.CodOBJComercialPai = null; os.CommitChanges();

            // The list was built before the objects were committed, so it is refreshed to load
            // them before they can become CurrentObject.
            list.Refresh();
            SingleChoiceAction newAction = w.GetController<NewObjectViewController>().NewObjectAction;
            list.CurrentObject = g;
            // New is disabled on a generic product and enabled on a folder, so new objects can
            // only be created under folders.
            Assert.False(newAction.Enabled.ResultValue);
            list.CurrentObject = b;
            Assert.True(newAction.Enabled.ResultValue);
            list.CurrentObject = a;
            // Deleting the root folder A must take its sub-folder B and the product G with it.
            w.GetController<DeleteObjectsViewController>().DeleteAction.DoExecute();
            // A fresh object space reads the database instead of the objects cached in os.
            using (IObjectSpace check = app.CreateObjectSpace())
                Assert.Null(check.FindObject<OBJComercialGenerico>(new BinaryOperator("Nome", g.Nome)));
        }

        [Fact]
        public void J31_ProductTreeSearchesAsTheUserTypes()
        {
            string name = U("Busca");
            // Committed in its own space and disposed, so the list's new space loads the folder
            // from the database.
            using (IObjectSpace os = app.CreateObjectSpace()) { os.CreateObject<OBJComercialPasta>().DescPasta = name; os.CommitChanges(); }
            IObjectSpace os2;
            ListView list = List<OBJComercial>(out os2);
            Show(list);
            TreeListEditor editor = Assert.IsType<TreeListEditor>(list.Editor);
            Assert.True(editor.TreeList.OptionsBehavior.AllowIncrementalSearch);
            // IncrementalSearch returns the node matching the typed text; its Data is the
            // OBJComercial whose description equals the whole unique name.
            Assert.Equal(name, ((OBJComercial)editor.TreeList.IncrementalSearch(name).Data).DescOBJComercial);
        }

        [Fact]
        public void J32_AnalysisProductOffersTheAnalysisMethodsAndDescribesItself()
        {
            METODO m, off, m2, off2;
            ANALISE a, other;
            // Two analyses, each with its own active and inactive method, are committed and
            // disposed before the view opens.
            using (IObjectSpace data = app.CreateObjectSpace()) { a = Analysis(data, out m, out off); other = Analysis(data, out m2, out off2); }
            IObjectSpace list;
            Window w = Show(List<OBJComercialAnalise>(out list));
            SingleChoiceAction newAction = w.GetController<NewObjectViewController>().NewObjectAction;
            // New offers one item per creatable type; the item whose Data is OBJComercialAnalise
            // opens the new product as the window's current object.
            newAction.DoExecute(newAction.Items.Single(i => (Type)i.Data == typeof(OBJComercialAnalise)));
            var p = (OBJComercialAnalise)w.View.CurrentObject;
            IObjectSpace os = w.View.ObjectSpace;
            Assert.Equal(BasePreco.Fixo, p.ModoPreco);
            Assert.False(p.EnsaioTerceirizado);
            // GetObject brings the committed analysis into the view's object space, since the
            // product can only refer to objects of its own space.
            p.Analise = os.GetObject(a);
            // Only the active method m is offered; the inactive link (status "I") is left out.
            Assert.Equal(new[] { os.GetObject(m) }, p.MetodosPossiveis.ToArray());
            p.Metodo = os.GetObject(m);
            p.Analise = os.GetObject(other);
            // m belongs only to analysis a, so switching to other clears the chosen method.
            Assert.Null(p.Metodo);
            p.Analise = os.GetObject(a); p.Metodo = os.GetObject(m); p.LID = 0.5;
            SimpleAction save = w.GetController<ModificationsController>().SaveAction;
            // Saving with only a limit set is refused; the same save passes once CodEng, UnidEng
            // and Acreditado are filled in on the next line.
            Assert.Throws<ValidationException>(() => save.DoExecute());
            p.CodEng = os.CreateObject<NotEng>(); p.UnidEng = "mg/L"; p.Acreditado = true;
            save.DoExecute();
            Assert.False(os.IsModified);
            // An accredited product's description is the analysis name followed by " *".
            Assert.Equal(a.DESCANALI + " *", p.DescOBJComercial);
            // The detail combines the method number with the link row's limits and unit, plus "-
            // Acreditado" because the product is accredited.
            Assert.Equal(m.NUMMETODO + " (1 a 5 mg/L) - Acreditado", p.Detalhe);
            p.EnsaioTerceirizado = true;
            // An outsourced product's description ends in " ***" instead.
            Assert.Equal(a.DESCANALI + " ***", p.DescOBJComercial);
            // A method read before it has its code lists its own analyses, none, once it has one.
            var novo = os.CreateObject<METODO>();
            Assert.NotEmpty(novo.Analises);
            novo.CODMET = Next<METODO>(os, "CODMET");
            Assert.Empty(novo.Analises);
        }

        [Fact]
        public void J33_LimitsAreCopiedFromTheChosenLimsHistoryRow()
        {
            IObjectSpace os;
            ListView list = List<OBJComercialAnalise>(out os);
            Window w = Show(list);
            METODO m, off;
            // Analysis runs in the list's own space, so p and its method are the objects the list
            // and the controller see.
            ANALISE a = Analysis(os, out m, out off);
            var eng = os.CreateObject<NotEng>();
            OBJComercialAnalise p = Product(os, a, m);
            os.CommitChanges();
            // Two history rows: one for the active method with distinct values, and one for the
            // inactive method filled with 9s, so picking up the wrong row would show in the
            // values.
            fixture.Scalar("insert into histincerteza (codanali, codmet, codinst, instrumento, liq, lsq, lid, lsd, codeng, unideng, nsignif, casasdecimais) values ("
                + N(a.CODANALI) + ", " + N(m.CODMET) + ", 1, 'ICP-1', 0.1, 100, 0.05, 200, " + eng.CodEng + ", 'ug/L', 3, true), ("
                + N(a.CODANALI) + ", " + N(off.CODMET) + ", 1, 'AA-1', 9, 9, 9, 9, null, 'x', 1, false)");
            // Refresh loads the committed product so it can become CurrentObject and the
            // controller works on it.
            list.Refresh();
            list.CurrentObject = p;
            var action = (PopupWindowShowAction)w.GetController<VC_OBJComercialAnalise>().Actions["paSelecionaHistIncerteza"];
            p.Metodo = null;
            // With no method chosen, the popup shows a message object instead of the history list.
            Assert.IsType<UIMessageContainerObject>(action.ShowPopupWindow().View.CurrentObject);
            p.Metodo = m;
            Window popup = action.ShowPopupWindow();
            var history = (ListView)popup.View;
            // Only the row for this analysis and method m is listed; the inactive method's row is
            // filtered out.
            Assert.Single(history.CollectionSource.List);
            history.CurrentObject = history.CollectionSource.List[0];
            // Accepting copies the chosen row and stores it, with no explicit save in the test.
            popup.GetController<DialogController>().AcceptAction.DoExecute();
            using (IObjectSpace check = app.CreateObjectSpace())
            {
                var saved = check.GetObject(p);
                // Mapping of the row's columns to the product: lid 0.05 → LID, lsd 200 → LSD, liq
                // 0.1 → LIQ, lsq 100 → LSQ, then the unit, the engineering code, nsignif 3 and
                // casasdecimais true.
                Assert.Equal(new object[] { 0.05, 200.0, 0.1, 100.0, "ug/L", eng.CodEng, 3, true },
                    new object[] { saved.LID, saved.LSD, saved.LIQ, saved.LSQ, saved.UnidEng, saved.CodEng.CodEng, saved.nSignif, saved.CasasDecimais });
            }
        }

        [Fact]
        public void J34_ChangingTheAnalysisChecksTheSaveRulesAtOnce()
        {
            IObjectSpace os;
            ListView list = List<OBJComercialAnalise>(out os);
            Show(list);
            METODO m, off;
            OBJComercialAnalise p = Product(os, Analysis(os, out m, out off), m);
            os.CommitChanges();
            list.Refresh();
            list.CurrentObject = p;
            // The error held before the change is kept, so the check below can tell that a new
            // error was recorded.
            Exception before = ErrorHandling.Instance.PageError;
            // Clearing the analysis must record a validation error right away, on the property
            // change itself, with no save involved.
            p.Analise = null;
            Assert.NotSame(before, ErrorHandling.Instance.PageError);
            Assert.IsType<ValidationException>(ErrorHandling.Instance.PageError);
        }

        [Fact]
        public void J35_PackageSumsMemberPricesAndKeepsItsMinimumValue()
        {
            IObjectSpace os;
            Show(List<OBJComercialPacote>(out os));
            var pk = os.CreateObject<OBJComercialPacote>();
            Assert.Equal(BasePreco.Fixo, pk.ModoPreco);
            pk.Nome = U("Pacote");
            int refreshed = 0;
            // Counts change notifications for the member price sum, so the test can check that it
            // refreshes as members are added.
            pk.Changed += (s, e) => { if (e.PropertyName == "SomatoriaPrecoProdutos") refreshed++; };
            var fixo = os.CreateObject<OBJComercialGenerico>(); fixo.Nome = U("F"); fixo.PrecoFixo = 100;
            // In cost mode the price is 80 / (1 − 0.20) = 100; with the fixed 100 this gives the
            // expected 200, so no tax applies to this price.
            var custo = os.CreateObject<OBJComercialGenerico>(); custo.Nome = U("C"); custo.ModoPreco = BasePreco.Custo; custo.Custo = 80; custo.Margem = 20;
            foreach (OBJComercial o in new OBJComercial[] { fixo, custo }) { var po = os.CreateObject<PacoteOBJ>(); po.CodObjComercial = o; pk.Objetos.Add(po); }
            Assert.Equal(200m, pk.SomatoriaPrecoProdutos);
            // At least one notification is expected for each of the two members added.
            Assert.True(refreshed >= 2);
            pk.IncompletoUsarPrecoSubItens = true; pk.PrecoFixo = 150; pk.ValorMinimo = 160;
            // With IncompletoUsarPrecoSubItens set, a fixed price of 150 under a minimum of 160 is
            // refused with a "valor mínimo" error.
            Assert.Contains("valor mínimo", Assert.Throws<ValidationException>(() => os.CommitChanges()).Message);
            // A price equal to the minimum is accepted, so the check only refuses values strictly
            // below it.
            pk.ValorMinimo = 150;
            os.CommitChanges();
            // Opened from the "OBJ Comercial" list, the package shows in the detail view of its own class.
            IObjectSpace listOs;
            ListView all = List<OBJComercial>(out listOs);
            Window w = Show(all);
            all.CurrentObject = listOs.GetObject(pk);
            // Opening the package from the base-class list must show the detail view of
            // OBJComercialPacote itself, not that of OBJComercial.
            w.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.DoExecute();
            Assert.Equal("OBJComercialPacote_DetailView", w.View.Id);
            // On a new package's form, "Objetos" › New adds a member with no product yet; each gets its product and the package saves.
            IObjectSpace formOs = app.CreateObjectSpace();
            var novo = formOs.CreateObject<OBJComercialPacote>(); novo.Nome = U("Pacote");
            Window form = Show(app.CreateDetailView(formOs, novo));
            // The New action belongs to the nested "Objetos" list's own frame, not to the form
            // window.
            SingleChoiceAction membro = ((ListPropertyEditor)((DetailView)form.View).FindItem("Objetos")).Frame.GetController<NewObjectViewController>().NewObjectAction;
            foreach (OBJComercial o in new OBJComercial[] { fixo, custo })
            {
                // Each New opens a member with no product; the window shown last holds it, and the
                // matching product from the form's space is set on it.
                membro.DoExecute(membro.Items[0]);
                ((PacoteOBJ)app.ShowViewStrategy.LastShownWindow.View.CurrentObject).CodObjComercial = formOs.GetObject(o);
            }
            ClienteTests.Salva(form);
            // Both members must reach the database under the new package's key.
            Assert.Equal(2L, fixture.Scalar("select count(*) from pacoteobj where codobjcomercialpacote = " + novo.CodObjComercial));
            var twin = os.CreateObject<OBJComercialPacote>(); twin.Nome = pk.Nome;
            // A second package with the same name is refused.
            Assert.Throws<ValidationException>(() => os.CommitChanges());
        }

        [Fact]
        public void J36_GroupLabelIsWrittenToTheSelectedPackageMembers()
        {
            IObjectSpace os = app.CreateObjectSpace();
            var pk = os.CreateObject<OBJComercialPacote>(); pk.Nome = U("Grupos");
            for (int i = 0; i < 2; i++)
            {
                var g = os.CreateObject<OBJComercialGenerico>(); g.Nome = U("Item");
                var po = os.CreateObject<PacoteOBJ>(); po.CodObjComercial = g; po.DescGrupo = "Metais"; pk.Objetos.Add(po);
            }
            os.CommitChanges();
            DetailView view = app.CreateDetailView(os, pk);
            Show(view);
            ListPropertyEditor members = view.GetItems<ListPropertyEditor>().Single(e => e.PropertyName == "Objetos");
            // Both members are selected in the nested list before the group action runs.
            members.ListView.Editor.SetSelection(pk.Objetos.ToList());
            ((SimpleAction)members.Frame.GetController<VC_PacoteOBJ_ListView>().Actions["saMudaGrupo"]).DoExecute();
            Window dialog = app.ShowViewStrategy.LastShownWindow;
            var box = (UIInputBox)dialog.View.CurrentObject;
            // The input box opens prefilled with the members' current group label.
            Assert.Equal("Metais", box.Valor);
            box.Valor = "Orgânicos";
            // Accepting writes the typed label to every selected member and stores it, as the
            // fresh space below confirms.
            dialog.GetController<DialogController>().AcceptAction.DoExecute();
            using (IObjectSpace check = app.CreateObjectSpace())
                Assert.All(check.GetObject(pk).Objetos, po => Assert.Equal("Orgânicos", po.DescGrupo));
        }

        [Fact]
        public void J37_GenericProductStartsFixedAndNeedsAUniqueName()
        {
            IObjectSpace os;
            Show(List<OBJComercialGenerico>(out os));
            var g = os.CreateObject<OBJComercialGenerico>();
            Assert.Equal(BasePreco.Fixo, g.ModoPreco);
            // A generic product with no name cannot be saved.
            Assert.Throws<ValidationException>(() => os.CommitChanges());
            g.Nome = U("Coleta");
            os.CommitChanges();
            var twin = os.CreateObject<OBJComercialGenerico>(); twin.Nome = g.Nome;
            // Names are unique among generic products.
            Assert.Throws<ValidationException>(() => os.CommitChanges());
        }

        // A business unit with the given tax rates and a user of it, logged on in a new start of the program.
        UnidadeDeNegocio LogonInUnitWithTaxes(params decimal[] rates)
        {
            IObjectSpace os = app.CreateObjectSpace();
            var un = os.CreateObject<UnidadeDeNegocio>(); un.Nome = un.NomeFantasia = U("UN");
            foreach (decimal rate in rates)
            {
                // One ImpostoUN per rate, each with its own newly created tax named with a unique
                // ISS label.
                var tax = os.CreateObject<ImpostoUN>(); tax.UN = un; tax.Valor = rate;
                tax.CodImposto = os.CreateObject<Imposto>(); tax.CodImposto.DescImposto = U("ISS");
            }
            var user = os.CreateObject<Usuario>(); user.NomeLogin = user.Nome = U("vendedor"); user.SetPassword("x"); user.UN = un;
            os.CommitChanges();
            // The logon happens in a new start from the fixture; J38 relies on products made in
            // the shared app then picking up this unit's taxes.
            fixture.CreateApplication().Logon(new AuthenticationBeltatiaLogonParameters { UserName = user.NomeLogin, Password = "x" });
            return un;
        }

        [Fact]
        public void J38_PriceIsCostGrossedUpForTaxThenMarginAndMatricesArePricedOnce()
        {
            LogonInUnitWithTaxes(4, 6);
            IObjectSpace os;
            Show(List<OBJComercialAnalise>(out os));
            METODO m, off;
            OBJComercialAnalise p = Product(os, Analysis(os, out m, out off), m);
            p.ModoPreco = BasePreco.Custo; p.Custo = 100; p.Margem = 20;
            // Rates 4 and 6 add up to a tax of 10.
            Assert.Equal(10m, p.Imposto);
            // Cost is grossed up for tax first and then for margin: 100 / (1 − 0.10) = 111.11,
            // then / (1 − 0.20) = 138.89.
            Assert.Equal(138.89m, Math.Round(Preco.CalculaPreco(p), 2));
            // Cost-mode prices are marked "(C)".
            Assert.EndsWith("(C)", p.DescPreco);
            var mx = os.CreateObject<Matriz>(); mx.DescMatriz = U("Água"); mx.CodCompDist = os.CreateObject<COMPDIST>(); mx.CdClasse = os.CreateObject<TCLASSE>();
            var price = os.CreateObject<OBJAnaliPrecoMatriz>(); price.PrecoFixo = 90; p.PrecoMatriz.Add(price);
            // A matrix price without a matrix is refused.
            Assert.Throws<ValidationException>(() => os.CommitChanges());
            price.Codmatriz = mx;
            os.CommitChanges();
            // A matrix row with a fixed price is priced at that amount.
            Assert.Equal(90m, Preco.CalculaPreco(price));
            var again = os.CreateObject<OBJAnaliPrecoMatriz>(); again.Codmatriz = mx; p.PrecoMatriz.Add(again);
            // A second price for the same matrix fails on commit; any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => os.CommitChanges());
        }

        [Fact]
        public void J39_BusinessUnitTotalTaxIsSummedOnEachRead()
        {
            IObjectSpace os;
            Show(List<ImpostoUN>(out os));
            UnidadeDeNegocio un;
            // The unit is committed in its own space and then fetched into os, so the tax rows
            // below can point to it.
            using (IObjectSpace units = app.CreateObjectSpace()) { un = units.CreateObject<UnidadeDeNegocio>(); un.Nome = U("UN"); units.CommitChanges(); }
            un = os.GetObject(un);
            var iss = os.CreateObject<Imposto>(); iss.DescImposto = U("ISS");
            var pis = os.CreateObject<Imposto>(); pis.DescImposto = U("PIS");
            var r1 = os.CreateObject<ImpostoUN>(); r1.UN = un; r1.CodImposto = iss; r1.Valor = 5;
            var r2 = os.CreateObject<ImpostoUN>(); r2.UN = un; r2.Valor = 3.65m;
            // r2 has no tax chosen, so the commit is refused until pis is set.
            Assert.Throws<ValidationException>(() => os.CommitChanges());
            r2.CodImposto = pis;
            os.CommitChanges();
            // 5 + 3.65 = 8.65.
            Assert.Equal(8.65m, un.ImpostoTotal);
            using (IObjectSpace other = app.CreateObjectSpace())
            {
                var r3 = other.CreateObject<ImpostoUN>(); r3.UN = other.GetObject(un); r3.CodImposto = other.CreateObject<Imposto>(); r3.Valor = 2;
                other.CommitChanges();
            }
            // A row added and committed in another space is included without reloading un: 8.65 +
            // 2 = 10.65, so the total is summed again on each read.
            Assert.Equal(10.65m, un.ImpostoTotal);
            var twin = os.CreateObject<ImpostoUN>(); twin.UN = un; twin.CodImposto = iss; twin.Valor = 1;
            // A second row with the same unit and tax fails on commit.
            Assert.ThrowsAny<Exception>(() => os.CommitChanges());
        }

        [Fact]
        public void PricesFollowTheirModeAndTheMinimumValueChecksPriceOrRawCost()
        {
            LogonInUnitWithTaxes(10);
            IObjectSpace os;
            Show(List<OBJComercialPacote>(out os));
            var g = os.CreateObject<OBJComercialGenerico>(); g.Nome = U("Laudo"); g.PrecoFixo = 50; g.Custo = 999;
            // In fixed mode the cost of 999 is ignored.
            Assert.Equal(50m, Preco.CalculaPreco(g));
            Assert.DoesNotContain("(C)", g.DescPreco);
            g.ModoPreco = BasePreco.Custo; g.Custo = 90; g.Margem = 10;
            // With a tax of 10: 90 / (1 − 0.10) = 100, then / (1 − 0.10) = 111.11.
            Assert.Equal(111.11m, Math.Round(Preco.CalculaPreco(g), 2));
            g.Margem = 100;
            // A margin of 100 gives a price of 0.
            Assert.Equal(0m, Preco.CalculaPreco(g));
            var pk = os.CreateObject<OBJComercialPacote>(); pk.Nome = U("Pacote"); pk.ValorMinimo = 100; pk.PrecoFixo = 10;
            // The package commits with a fixed price of 10 under a minimum of 100 because
            // IncompletoUsarPrecoSubItens is still off.
            os.CommitChanges();
            pk.IncompletoUsarPrecoSubItens = true; pk.ModoPreco = BasePreco.Custo; pk.Custo = 95; pk.Margem = 50;
            // In cost mode the minimum is checked against the raw cost: 95 < 100 is refused,
            // although the price 95 / 0.9 / 0.5 ≈ 211 is above 100.
            Assert.Throws<ValidationException>(() => os.CommitChanges());
            pk.Custo = 100;
            os.CommitChanges();
        }

        [Fact]
        public void AnalysisProductIsUniquePerAnalysisMethodAndAccreditation()
        {
            IObjectSpace os;
            Show(List<OBJComercialAnalise>(out os));
            METODO m, off;
            ANALISE a = Analysis(os, out m, out off);
            Product(os, a, m);
            Product(os, a, off);
            // (a, m, not accredited) and (a, off, not accredited) are different combinations, so
            // both are saved.
            os.CommitChanges();
            // Accreditation makes (a, m, accredited) a third distinct combination.
            Product(os, a, m).Acreditado = true;
            os.CommitChanges();
            Product(os, a, m);
            // A second (a, m, not accredited) repeats a combination and is refused.
            Assert.Contains("combinação de análise, método e acreditação", Assert.Throws<ValidationException>(() => os.CommitChanges()).Message);
        }

        [Fact]
        public void ProductInAProposalKeepsAnalysisAndMethodAndLeavesPackagesWhenDeactivated()
        {
            IObjectSpace os;
            Show(List<OBJComercialAnalise>(out os));
            METODO m, off;
            ANALISE a = Analysis(os, out m, out off);
            OBJComercialAnalise used = Product(os, a, m), free = Product(os, a, off);
            var pk = os.CreateObject<OBJComercialPacote>(); pk.Nome = U("Pacote");
            // The same free product is a member of two packages.
            var po = os.CreateObject<PacoteOBJ>(); po.CodObjComercial = free; pk.Objetos.Add(po);
            var pk2 = os.CreateObject<OBJComercialPacote>(); pk2.Nome = U("Pacote");
            var po2 = os.CreateObject<PacoteOBJ>(); po2.CodObjComercial = free; pk2.Objetos.Add(po2);
            os.CommitChanges();
            using (IObjectSpace sales = app.CreateObjectSpace())
            {
                var item = sales.CreateObject<ItemPropostaEnsaio>(); item.CodProposta = sales.CreateObject<Proposta>();
                // The analysis item is created on the sales session, tied to the used product and
                // linked to a proposal item.
                new ItemOBJAnalise(((XPObjectSpace)sales).Session, sales.GetObject(used)) { CodItemProposta = item };
                sales.CommitChanges();
            }
            used.Metodo = off;
            // Once a product is used in a proposal, its method cannot be changed.
            Assert.Contains("Produto está sendo utilizado", Assert.Throws<ValidationException>(() => os.CommitChanges()).Message);
            // free is set to accredited so that, with method m, it does not repeat used's (a, m,
            // not accredited) combination.
            used.Metodo = m; free.Metodo = m; free.Acreditado = true;
            os.CommitChanges();
            // Deactivating a product removes its membership from every package.
            free.Ativo = false;
            os.CommitChanges();
            using (IObjectSpace check = app.CreateObjectSpace())
                Assert.Empty(check.GetObject(pk).Objetos.Concat(check.GetObject(pk2).Objetos));
        }

        [Fact]
        public void AnalysisProductTakesTheLatestOpenStandardRowWithTheLowestInstrument()
        {
            IObjectSpace os = app.CreateObjectSpace();
            METODO m, off;
            ANALISE a = Analysis(os, out m, out off);
            // The standard's key is not generated, so it is taken with Next; setting it on m ties
            // the method to the standard.
            var norma = os.CreateObject<Normatecnica>(); norma.CodNormaTecnica = Next<Normatecnica>(os, "CodNormaTecnica"); m.CodNormaTecnica = norma;
            // One lookup gives two consecutive instrument codes for objects not yet committed.
            decimal inst = Next<INSTRUM>(os, "CODINST");
            os.CreateObject<INSTRUM>().CODINST = inst; os.CreateObject<INSTRUM>().CODINST = inst + 1;
            os.CommitChanges();
            // Builds one VALUES tuple: analysis, method, instrument, standard, start and end date
            // expressions, and edition.
            Func<decimal, string, string, string> row = (i, dates, edition) => "(" + N(a.CODANALI) + ", " + N(m.CODMET) + ", " + N(i) + ", " + N(norma.CodNormaTecnica) + ", " + dates + ", '" + edition + "')";
            // Rows: B (instrument inst+1, open since yesterday), A (inst, open since yesterday),
            // Revogada (ended five days ago), Futura (starts in five days).
            fixture.Scalar("insert into histnormaanalimet (codanali, codmet, codinst, codnormatecnica, datainc, datafim, edicao) values "
                + string.Join(", ", row(inst + 1, "current_date - 1, null", "B"), row(inst, "current_date - 1, null", "A"),
                    row(inst, "current_date - 10, current_date - 5", "Revogada"), row(inst, "current_date + 5, null", "Futura")));
            // Only B and A are open and already started; they tie on start date, and A has the
            // lower instrument.
            Assert.Equal("A", Product(os, a, m).HistNormaAnaliMet.Edicao);
            // Reading the standard row must not leave a new Proposta pending save in the session.
            Assert.Empty(((XPObjectSpace)os).Session.GetObjectsToSave().OfType<Proposta>());
        }
    }
}
