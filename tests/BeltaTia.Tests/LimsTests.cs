/*
 * Exercises the link with the external laboratory system: publish actions that copy legacy rows
 * into relation lists, creation of samples and collection points through a session command, and
 * formatting and database views of laboratory master data. Tests set rows up both through object
 * spaces and with raw SQL through fixture.Scalar, then read them back through either route. Show
 * logs a fresh application on when needed and opens a view in a new window beside the startup
 * window. Tag keeps the names of each run unique.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class LimsTests
    {
        readonly AppFixture fixture;
        public LimsTests(AppFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Logon happens only on the first call for an application. The window returned is the one
        /// the view was opened in, not the main window.
        /// </summary>
        static Window Show(XafApplication app, View view)
        {
            if (!app.IsLoggedOn) app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = "Administrador", Password = "admin" });
            Window main = app.ShowViewStrategy.ShowStartupWindow();
            app.ShowViewStrategy.ShowView(new ShowViewParameters(view) { TargetWindow = TargetWindow.NewWindow }, new ShowViewSource(main, null));
            return app.ShowViewStrategy.LastShownWindow;
        }

        static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 10); }

        /// <summary>
        /// Each entry pairs a relation list type with its publish action id and the criteria path
        /// to the legacy name. Before publishing, no row carries the tag; after two runs, exactly
        /// one does, so publishing twice adds nothing more.
        /// </summary>
        [Fact]
        public void PublicaActionsMapEachLegacyItemOnceAndRefreshTheirLists()
        {
            XafApplication app = fixture.CreateApplication();
            string tag = Tag();
            IObjectSpace os = app.CreateObjectSpace();
            os.CreateObject<m_VarSaida_Full>().NmVs = tag;
            os.CreateObject<m_UltLimite>().NmLimite = tag;
            os.CreateObject<m_Matriz>().NmMatriz = tag;
            var unidade = os.CreateObject<m_Udmetodo01>();
            // The key is set by hand; Random.Next excludes its upper bound, so the key is a
            // positive value below int.MaxValue.
            unidade.CdUDMetodo01 = new Random().Next(1, int.MaxValue);
            unidade.NmUDMetodo01 = tag;
            os.CreateObject<m_SitProcesso>().NmSitProcesso = tag;
            os.CreateObject<m_Usuario>().NmUsuario = tag;
            os.CommitChanges();
            var lists = new[] {
                Tuple.Create(typeof(m_RelAnaliseVarSaida), "saPublicaRelAnaliseVarSaida", "CdVs.NmVs"),
                Tuple.Create(typeof(m_RelLimite), "saPublicaRelGrpVs", "IdAuxLimite.NmLimite"),
                Tuple.Create(typeof(m_RelMatriz), "saPublicaRelMatriz", "CodMatrizLims.NmMatriz"),
                Tuple.Create(typeof(m_RelMetodoUdmetodo01), "saPublicaRelMetodoUdmetodo01", "CdUDMetodo01.NmUDMetodo01"),
                Tuple.Create(typeof(m_RelSitProcesso), "saPublicaRelSitProcesso", "CdSitProcesso.NmSitProcesso"),
                Tuple.Create(typeof(m_RelUsuario), "saPublicaRelUsuario", "CdUsuario.NmUsuario") };
            foreach (var list in lists)
            {
                ListView view = app.CreateListView(app.CreateObjectSpace(), list.Item1, true);
                Window window = Show(app, view);
                var evaluator = new ExpressionEvaluator(CriteriaOperator.Parse(list.Item3 + " = ?", tag));
                Assert.Empty(evaluator.Filter(view.CollectionSource.List));
                // All controllers of the window are searched. Single fails if the action id is
                // missing or appears more than once.
                var publica = (SimpleAction)window.Controllers.SelectMany(c => c.Actions).Single(a => a.Id == list.Item2);
                publica.DoExecute();
                publica.DoExecute();
                // Filter evaluates the criterion in memory against the list, which must have been
                // refreshed by the action.
                Assert.Single(evaluator.Filter(view.CollectionSource.List));
            }
        }

        [Fact]
        public void CriaAmostraCreatesTheSampleInTheLimsAndLoadsIt()
        {
            XafApplication app = fixture.CreateApplication();
            var os = (XPObjectSpace)app.CreateObjectSpace();
            // The point key is one above the largest existing key, and the insert returns it.
            object ponto = fixture.Scalar("insert into pontocoleta (ponto, identponto) select coalesce(max(ponto), 0) + 1, 'J89' from pontocoleta returning ponto");
            PontoColeta p = os.GetObjectByKey<PontoColeta>(ponto);
            var coleta = new DateTime(2031, 3, 4, 9, 30, 0);

            Amostra a = Amostra.CriaAmostra(os, UniLIMSXPOOracleProvider.ObterComandoDaSessao(os.Session), p, coleta, coleta, 7m, 12m, "J89");

            Assert.Same(p, a.PONTO);
            // DATACOLETA keeps only the date part, while HORACOLETA keeps the full collection
            // time.
            Assert.Equal(new object[] { "C", coleta.Date, coleta }, new object[] { a.STATUSAMO, a.DATACOLETA, a.HORACOLETA });
            // The sample number takes the collection year as its suffix.
            Assert.Matches("^[1-9][0-9]*/2031$", a.NumAmostra);
            // The stored row shows origin "P", the matrix code passed as 12m, and the details
            // text.
            Assert.Equal("P|12|J89", fixture.Scalar("select orgamostra || '|' || codmatriz || '|' || detalhes from amostra where amostra = " + a.AMOSTRA));
        }

        // A client with an address, a class, a component, and the organisation unit of new points.
        Empresa Cliente(XPObjectSpace os, string tag, out TCLASSE classe, out COMPDIST comp)
        {
            // The state's Sigla is the run's tag, so every client gets its own state.
            var uf = os.CreateObject<Cep_UFs>();
            uf.Sigla = tag;
            var municipio = os.CreateObject<Municipio>();
            municipio.DescMunicipio = "Cidade " + tag;
            var bairro = os.CreateObject<Bairro>();
            bairro.CodMunicipio = municipio;
            var tipo = os.CreateObject<TpoLogra>();
            tipo.AbrevTpoLogra = "R";
            var logra = os.CreateObject<Logradouro>();
            logra.CodTpoLogra = tipo;
            logra.DescLogra = "Augusta";
            var endereco = os.CreateObject<DXAF_Endereco>();
            endereco.CodUF = uf;
            endereco.CodBairro = bairro;
            endereco.CodLogra = logra;
            endereco.Numero = 15;
            var cliente = os.CreateObject<Empresa>();
            cliente.NomeFantasia = "Cliente " + tag;
            cliente.DescBusinessPessoa = "Cliente " + tag + " Ltda";
            cliente.Endereco = endereco;
            (classe = os.CreateObject<TCLASSE>()).NMCLASSE = tag;
            (comp = os.CreateObject<COMPDIST>()).DESCCOMPDIST = tag;
            var organog = os.CreateObject<Organog>();
            // The organisation unit is committed before its CODORGANOG is copied into the setting.
            os.CommitChanges();
            // The setting row is keyed by its parameter name; an existing row is reused and
            // overwritten.
            var cfg = os.GetObjectByKey<CFGNetC>("PONTOPADRAO_CODORGANOG") ?? os.CreateObject<CFGNetC>();
            cfg.PARAMNETC = "PONTOPADRAO_CODORGANOG";
            cfg.VALORNETC = organog.CODORGANOG.ToString();
            os.CommitChanges();
            return cliente;
        }

        [Fact]
        public void CriaPontoColetaCreatesThePointWithItsNetworkAndSectorAndReadsItsOrigin()
        {
            XafApplication app = fixture.CreateApplication();
            string tag = Tag();
            var os = (XPObjectSpace)app.CreateObjectSpace();
            TCLASSE classe; COMPDIST comp;
            Empresa cliente = Cliente(os, tag, out classe, out comp);
            // Point creation here runs with the integration setting on.
            using (new AppSettings("IntegracaoUnilims", "S"))
            {
                PontoColeta p = PontoColeta.CriaPontoColeta(os, UniLIMSXPOOracleProvider.ObterComandoDaSessao(os.Session), cliente, "Torneira", "Fundos", classe, comp, cliente, 1, 0m);

                Assert.Equal(new object[] { "Torneira", "Fundos", "Cliente " + tag, comp, classe },
                    new object[] { p.IDENTPONTO, p.COMPLEMENTOPONTO, p.CODREDEDIST.DESCREDEDIST, p.CODREDEDIST.CODCOMPDIST, p.CDCLASSE });
                // The origin reads as "city - street type street, number".
                Assert.Equal("Cidade " + tag + " - R Augusta, 15", p.Procedencia);
                fixture.Scalar("delete from descponto where ponto = " + p.PONTO);
                // With its descponto rows deleted, the point's origin becomes empty, so
                // Procedencia is read from that table.
                Assert.Equal("", p.Procedencia);
                Assert.Equal(cliente.getSetorAbast(false), Convert.ToInt32(fixture.Scalar("select codsetorabast from pontocoleta where ponto = " + p.PONTO)));
            }
        }

        [Fact]
        public void CriaPontoColetaReusesTheNetworkKeepsAGivenKeyAndRefusesMissingData()
        {
            XafApplication app = fixture.CreateApplication();
            string tag = Tag();
            var os = (XPObjectSpace)app.CreateObjectSpace();
            TCLASSE classe; COMPDIST comp;
            Empresa cliente = Cliente(os, tag, out classe, out comp);
            // A key of 0m lets the method choose the point key; any other value is kept as given.
            Func<decimal, PontoColeta> cria = key => PontoColeta.CriaPontoColeta(os, UniLIMSXPOOracleProvider.ObterComandoDaSessao(os.Session), cliente, tag, null, classe, comp, cliente, 1, key);
            PontoColeta first = cria(0m);
            decimal key2 = first.PONTO + 1000;
            PontoColeta second = cria(key2);
            Assert.Equal(key2, second.PONTO);
            // The second point reuses the network made for the first, so only one network carries
            // the client's name.
            Assert.Same(first.CODREDEDIST, second.CODREDEDIST);
            Assert.Single(os.GetObjects<RedeDist>(CriteriaOperator.Parse("DESCREDEDIST = ?", "Cliente " + tag)));

            first.IDENTPONTO = "outro";
            // Committing a change to the first point's identification fails; Rollback restores the
            // object space so the next calls start clean.
            Assert.ThrowsAny<Exception>(() => os.CommitChanges());
            os.Rollback();
            // A missing class or component is refused with its own message; the command argument
            // is null in these calls.
            Assert.Equal("Elemento não informado na matriz", Assert.ThrowsAny<Exception>(() => PontoColeta.CriaPontoColeta(os, null, cliente, tag, null, null, comp, cliente, 1, 0m)).Message);
            Assert.Equal("Componente não informado na matriz", Assert.ThrowsAny<Exception>(() => PontoColeta.CriaPontoColeta(os, null, cliente, tag, null, classe, null, cliente, 1, 0m)).Message);
            // A setting that names no organisation unit fails with its own message.
            os.GetObjectByKey<CFGNetC>("PONTOPADRAO_CODORGANOG").VALORNETC = "-1";
            Assert.Equal("Organograma não encotrado", Assert.ThrowsAny<Exception>(() => cria(0m)).Message);
        }

        [Fact]
        public void LimsMasterDataNumbersAnalysesDescribesMethodsAndListsTheLimsViews()
        {
            XafApplication app = fixture.CreateApplication();
            string tag = Tag();
            var os = (XPObjectSpace)app.CreateObjectSpace();
            var analise = os.CreateObject<ANALISE>();
            var outra = os.CreateObject<ANALISE>();
            analise.DESCANALI = outra.DESCANALI = tag;
            var norma = os.CreateObject<Normatecnica>();
            // These keys are assigned by hand as one above the largest stored key.
            norma.CodNormaTecnica = Convert.ToDecimal(fixture.Scalar("select coalesce(max(codnormatecnica), 0) + 1 from normatecnica"));
            norma.SiglaNormaTec = "NBR";
            var metodo = os.CreateObject<METODO>();
            metodo.CODMET = Convert.ToDecimal(fixture.Scalar("select coalesce(max(codmet), 0) + 1 from metodo"));
            metodo.CodNormaTecnica = norma;
            metodo.NUMMETODO = "10";
            metodo.DESCRICAO = tag;
            metodo.DETMETODO = "Titulação";
            var equipe = os.CreateObject<Equipe>();
            Usuario admin = os.FindObject<Usuario>(new BinaryOperator("NomeLogin", "Administrador"));
            os.CommitChanges();
            // Analyses committed together receive consecutive CODANALI values.
            Assert.Equal(analise.CODANALI + 1, outra.CODANALI);

            fixture.Scalar(string.Format("insert into analimetodo (codanali, codmet, minmetodo, maxmetodo, unideng) values ({0}, {1}, 1, 5, 'mg'), ({2}, {1}, null, 5, 'mg');"
                + " insert into eqpusuario values ({3}, {4}); insert into histincerteza (codanali, codmet, liq) values ({0}, {1}, 0.5);"
                + " insert into gruport values ({3}, '{5}'); insert into limitepadrao (gruport, codanali, codorg, codcompdist, cdclasse, limsup, casasdecimais) values ({3}, {0}, 1, 1, 1, 5, 1)",
                analise.CODANALI, metodo.CODMET, outra.CODANALI, equipe.CODEQUIPE, admin.Registro, tag));
            // With both limits stored, the text shows the range; with only the maximum, it shows
            // "max.".
            Assert.Equal(" (1 a 5 mg)", metodo.GetDescLimites(analise));
            Assert.Equal(" (5 mg max.)", metodo.GetDescLimites(outra));
            Assert.Equal("NBR - 10", metodo.DescMetodo);
            var cfg = os.GetObjectByKey<CFGNetC>("BELTATIA_MOSTRADETALHEMETODO") ?? os.CreateObject<CFGNetC>();
            cfg.PARAMNETC = "BELTATIA_MOSTRADETALHEMETODO";
            // With the detail setting on, the description also carries the method description and
            // its detail; it is set back to "N" afterwards so the short form is what other tests
            // see.
            cfg.VALORNETC = "S";
            os.CommitChanges();
            Assert.Equal("NBR - 10 - " + tag + " - Titulação", metodo.DescMetodo);
            cfg.VALORNETC = "N";
            os.CommitChanges();

            // The eqpusuario row puts the team among the user's teams.
            Assert.Contains(admin.Equipes, e => e.CODEQUIPE == equipe);
            var limite = os.FindObject<V_LIMITESPADRAOMATRIZ_DXAF>(new BinaryOperator("GruPort", equipe.CODEQUIPE));
            // The stored casasdecimais value of 1 reads as true.
            Assert.Equal(new object[] { tag, analise, true }, new object[] { limite.DescGruPort, limite.CodAnali, limite.CasasDecimais });
            foreach (Type type in new[] { typeof(V_ANALIMETODO_DXAF), typeof(V_HISTINCERTEZA_DXAF), typeof(V_LIMITESPADRAOMATRIZ_DXAF), typeof(V_ANALISECRITICA_DXAF), typeof(V_EQPUSUARIO_DXAF) })
            {
                ListView list = app.CreateListView(app.CreateObjectSpace(), type, true);
                Show(app, list);
                // Each list must show every row of the database object named after its type.
                Assert.Equal(Convert.ToInt32(fixture.Scalar("select count(*) from " + type.Name)), list.CollectionSource.List.Count);
            }
            // The escaped underscores make the pattern match the literal "v_..._dxaf" names, and
            // all of them must be views.
            Assert.Equal("VIEW", fixture.Scalar("select string_agg(distinct table_type, ',') from information_schema.tables where table_name like 'v\\_%\\_dxaf'"));
        }
    }
}
