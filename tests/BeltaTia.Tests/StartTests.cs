/*
 * Checks what application start-up registers and seeds. It registers modules, custom criteria
 * functions, a link table's columns, model extenders and validation rules. It seeds the default
 * logins and their single business unit. The second test calls CreateApplication before reading
 * through fixture.Application, so the seeded rows are checked after one more start.
 */
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture fixture;
        public StartTests(AppFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void ModulesRegisterFunctionsLinkTableExtendersAndRules()
        {
            XafApplication application = fixture.Application;
            Assert.Contains(application.Modules, m => m is BeltaTiaModule);
            Assert.Contains(application.Modules, m => m is BeltaTia.Module.Win.BeltaTiaWindowsFormsModule);
            // GetCustomFunction looks functions up by name in a process-wide registry and returns
            // null for an unregistered name.
            foreach (string name in new[] { "UnidadeAtual", "FuncaoVerificarUsuarioGerencial", "EhIntegracaoUnilims" })
                Assert.NotNull(CriteriaOperator.GetCustomFunction(name));
            // All three columns must exist; PostgreSQL's count(*) is a bigint, hence 3L rather
            // than 3.
            Assert.Equal(3L, fixture.Scalar("select count(*) from information_schema.columns where table_name = 'relempresagrupo' and column_name in ('codrelempresagrupo', 'codempresagrupo', 'codempresa')"));
            // These two asserts pass only if the model nodes implement the extender interfaces.
            Assert.IsAssignableFrom<IModelShowDetailView>(application.Model.Views["Usuario_ListView"]);
            Assert.IsAssignableFrom<IModelVisibleInRegraAcesso>(application.Model.BOModel.GetClass(typeof(Usuario)));
            // Validator.RuleSet is static, so these rules stay registered for the whole process.
            Assert.Contains(Validator.RuleSet.RegisteredRules, r => r is BeltatiaPessoaRule);
            Assert.Contains(Validator.RuleSet.RegisteredRules, r => r is OBJComercialPacoteRule);
        }

        [Fact]
        public void StartSeedsLoginsOnceWithTheirBusinessUnit()
        {
            fixture.CreateApplication();
            using (IObjectSpace os = fixture.Application.CreateObjectSpace())
            {
                Usuario admin = os.FindObject<Usuario>(new BinaryOperator("NomeLogin", "Administrador"));
                // The wrong password must fail too, so a check that accepts anything cannot pass.
                Assert.True(admin.ComparePassword("admin"));
                Assert.False(admin.ComparePassword("other"));
                Assert.True(os.FindObject<Usuario>(new BinaryOperator("NomeLogin", "Cliente")).ComparePassword("beltatiacli"));
                // Single rather than FindObject: the extra start must not have added a second
                // Administrador or Cliente login.
                Assert.Single(os.GetObjects<Usuario>(CriteriaOperator.Parse("NomeLogin = 'Administrador'")));
                Assert.Single(os.GetObjects<Usuario>(CriteriaOperator.Parse("NomeLogin = 'Cliente'")));
                Assert.Equal("Unidade Principal", admin.UN.Nome);
                // Only one business unit exists in total, so the logins share it.
                Assert.Single(os.GetObjects<UnidadeDeNegocio>());
                Assert.NotNull(os.FindObject<UsuarioDXAF>(new BinaryOperator("Registro", admin)));
            }
        }
    }
}
