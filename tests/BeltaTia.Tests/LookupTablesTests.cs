/*
 * Exercises the lookup tables. New records get defaults, and a save checks the rules of every new
 * object in the space and reports each broken one. Constant tables offer no New or Delete, and
 * LIMS-fed tables offer no New when integrated. A matrix's lookups can create their targets in a
 * dialog, and a contact's extra field caption comes from a setting. Show logs on as the
 * administrator when needed and opens a view in a new window off the startup window, so that
 * window's controllers can be driven; the order tests reuse it.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.Validation;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class LookupTablesTests
    {
        readonly AppFixture fixture;
        public LookupTablesTests(AppFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Returns the last window shown, which is the one just opened because the view targets a
        /// new window.
        /// </summary>
        internal static Window Show(XafApplication app, View view)
        {
            // Logs on only once per application; later calls reuse the session.
            if (!app.IsLoggedOn) app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = "Administrador", Password = "admin" });
            Window main = app.ShowViewStrategy.ShowStartupWindow();
            app.ShowViewStrategy.ShowView(new ShowViewParameters(view) { TargetWindow = TargetWindow.NewWindow }, new ShowViewSource(main, null));
            return app.ShowViewStrategy.LastShownWindow;
        }

        [Fact]
        public void LookupTablesCheckTheirRulesSetDefaultsAndHideEditingOfConstants()
        {
            XafApplication app = fixture.CreateApplication();
            // A fresh tag per run keeps these records apart from any others, so finding an object
            // by its description matches only this test's rows.
            string tag = Guid.NewGuid().ToString("N");
            IObjectSpace os = app.CreateObjectSpace();
            var ramo = os.CreateObject<Ramoativ>();
            Assert.Equal(417, ramo.ConsTipoRamo);
            var comp = os.CreateObject<COMPDIST>();
            var twin = os.CreateObject<COMPDIST>();
            // Both distribution components get the same description, and the save must refuse
            // both. The municipality's description is enough for it to pass.
            comp.DESCCOMPDIST = twin.DESCCOMPDIST = tag;
            var municipio = os.CreateObject<Municipio>();
            municipio.DescMunicipio = tag;
            Window window = Show(app, app.CreateDetailView(os, ramo));
            // Saving from the branch's window validates every new object of the object space, not
            // just the one shown. The broken rules must come in creation order: ramo, comp, twin.
            var error = Assert.Throws<ValidationException>(() => window.GetController<ModificationsController>().SaveAction.DoExecute());
            Assert.Equal(new object[] { ramo, comp, twin }, error.Result.BrokenRules.Select(r => r.Target));
            ramo.DescRamoativ = tag;
            // With the branch described and the duplicate deleted, the second save passes.
            os.Delete(twin);
            window.GetController<ModificationsController>().SaveAction.DoExecute();
            // The stored municipality has ConsLibLogra 1 even though the test never sets it.
            Assert.Equal(1, app.CreateObjectSpace().FindObject<Municipio>(new BinaryOperator("DescMunicipio", tag)).ConsLibLogra);

            // Constant tables are read-only in their lists, so both New and Delete are
            // deactivated.
            foreach (Type type in new[] { typeof(Constantes), typeof(PLANOFINALIDADE), typeof(ORGREGULA) })
            {
                Window list = Show(app, app.CreateListView(app.CreateObjectSpace(), type, true));
                Assert.False(list.GetController<NewObjectViewController>().NewObjectAction.Active);
                Assert.False(list.GetController<DeleteObjectsViewController>().DeleteAction.Active);
            }
            // Distribution components and classes come from the LIMS when integrated with it.
            foreach (Type type in new[] { typeof(COMPDIST), typeof(TCLASSE) })
                using (new AppSettings("IntegracaoUnilims", "S"))
                {
                    IObjectSpace space = app.CreateObjectSpace();
                    Assert.False(Show(app, app.CreateDetailView(space, space.CreateObject(type))).GetController<NewObjectViewController>().NewObjectAction.Active);
                }

            // A matrix's distribution component, class and sample type are made from its own lookups (OK refuses what the rules refuse); constants offer no New.
            os = app.CreateObjectSpace();
            var matriz = os.CreateObject<Matriz>();
            matriz.DescMatriz = tag;
            window = Show(app, app.CreateDetailView(os, matriz));
            // Each lookup's New opens a dialog for an object of the lookup's type. Accepting it
            // sets the property to that object as taken into the matrix's object space.
            foreach (string member in new[] { "CodCompDist", "CdClasse", "CodTipoAmostra" })
            {
                var lookup = (WinPropertyEditor)((DetailView)window.View).FindItem(member);
                lookup.LookupNewAction.DoExecute(lookup.LookupNewAction.Items[0]);
                Window dialog = app.ShowViewStrategy.LastShownWindow;
                var made = dialog.View.CurrentObject;
                var tipo = made as TipoAmostra;
                // Only the sample type is refused on OK as first made: the accept throws and the
                // dialog stays open. A constant of group 0 is then put in its ConsLiquida.
                if (tipo != null)
                {
                    Assert.Throws<ValidationException>(() => dialog.GetController<DialogController>().AcceptAction.DoExecute());
                    Assert.False(dialog.IsClosed);
                    tipo.ConsLiquida = dialog.View.ObjectSpace.FindObject<Constantes>(CriteriaOperator.Parse("GruConsts = 0"));
                }
                // The description member depends on the lookup: DESCCOMPDIST, NMCLASSE or
                // DescTipoAmostra, each set to M plus the tag.
                made.GetType().GetProperty(member == "CodCompDist" ? "DESCCOMPDIST" : member == "CdClasse" ? "NMCLASSE" : "DescTipoAmostra").SetValue(made, "M" + tag);
                dialog.GetController<DialogController>().AcceptAction.DoExecute();
                Assert.Same(os.GetObject(made), lookup.PropertyValue);
            }
            // Saving the matrix also stores the objects made in the dialogs, so the reread
            // matrix's class carries the dialog's description.
            window.GetController<ModificationsController>().SaveAction.DoExecute();
            Assert.Equal("M" + tag, app.CreateObjectSpace().FindObject<Matriz>(new BinaryOperator("DescMatriz", tag)).CdClasse.NMCLASSE);
            // ConsLiquida looks up constants, so its lookup's New action is inactive.
            var liquida = (WinPropertyEditor)((DetailView)Show(app, app.CreateDetailView(os, os.CreateObject<TipoAmostra>())).View).FindItem("ConsLiquida");
            Assert.False(liquida.LookupNewAction.Active);
        }

        [Fact]
        public void ContactExtraFieldCaptionsComeFromSettings()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            // The setting is committed before the view is made, so a separate object space can
            // read it.
            var setting = os.CreateObject<CFGNetC>();
            setting.PARAMNETC = "LABEL_CONTATO.ADICIONAL2";
            setting.VALORNETC = "Setor";
            os.CommitChanges();
            IObjectSpace viewSpace = app.CreateObjectSpace();
            DetailView view = app.CreateDetailView(viewSpace, viewSpace.CreateObject<Contato>());
            // The caption is taken before showing, because the setting is applied only once the
            // view is shown.
            string before = ((PropertyEditor)view.FindItem("Adicional1")).Caption;
            Show(app, view);
            // Only Adicional2 takes the configured text; Adicional1 keeps the caption it had
            // before.
            Assert.Equal("Setor", ((PropertyEditor)view.FindItem("Adicional2")).Caption);
            Assert.Equal(before, ((PropertyEditor)view.FindItem("Adicional1")).Caption);
        }
    }
}
