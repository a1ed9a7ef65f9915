/*
 * Maps a sampling point for reading only. OnSaving throws on every save, so new points are made
 * only by CriaPontoColeta. That method fills a command with the point's data for an Oracle stored
 * procedure, runs it, and loads the resulting row by the key the procedure returns. Procedencia
 * reads the municipality and address from descponto through a raw query, but only when
 * Beltatia.IntegracaoUnilims is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using TalnerenLib;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;

namespace BeltaTia.Module

{
    /// <summary>
    /// Deletion is physical, and no optimistic-lock field is used for this table.
    /// </summary>
    [DeferredDeletion(false), OptimisticLocking(false)]
    [DefaultProperty("IDENTPONTO")]
    public class PontoColeta : XPCustomObject
    {


        #region XPPP
        public PontoColeta(Session session) : base(session) { }

        /// <summary>
        /// The key is not generated by XPO. Its value comes from the row the stored procedure
        /// creates.
        /// </summary>
        private decimal _PONTO; [Browsable(false)][Key]
        public decimal PONTO
        {
            get { return _PONTO; }
            set { SetPropertyValue("PONTO", ref _PONTO, value); }
        }

        private string _COMPLEMENTOPONTO; public string COMPLEMENTOPONTO
        {
            get { return _COMPLEMENTOPONTO; }
            set { SetPropertyValue("COMPLEMENTOPONTO", ref _COMPLEMENTOPONTO, value); }
        }

        private string _IDENTPONTO; public string IDENTPONTO
        {
            get { return _IDENTPONTO; }
            set { SetPropertyValue("IDENTPONTO", ref _IDENTPONTO, value); }
        }

        private RedeDist _CODREDEDIST; public RedeDist CODREDEDIST
        {
            get { return _CODREDEDIST; }
            set { SetPropertyValue("CODREDEDIST", ref _CODREDEDIST, value); }
        }

        private TCLASSE _CDCLASSE; public TCLASSE CDCLASSE
        {
            get { return _CDCLASSE; }
            set { SetPropertyValue("CDCLASSE", ref _CDCLASSE, value); }
        }

        protected override void OnSaving()
        {
            // Any commit that includes a new or changed PontoColeta fails here.
            throw new Exception("Alteração não é permitida para esta classe. Use [PontoColeta.CriaPontoColeta] para criar num novo ponto de coleta.");
        }
        #endregion 

        [NonPersistent]  public string Procedencia { 
            get 
            {
                // When the integration flag is off, an empty text is returned and no query is run.
                if (Beltatia.IntegracaoUnilims)
                {
                    DbCommand cmd = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Session);
                    cmd.CommandType = CommandType.Text;
                    // Oracle's || joins the municipality and address as "municipio - endereco".
                    // The point is bound through :pPonto, not concatenated into the text.
                    cmd.CommandText = @"select descmunicipio || ' - ' || endereco procedencia from descponto where ponto = :pPonto";
                    cmd.Parameters.Clear();
                    DbParameter Param = cmd.CreateParameter();
                    Param.ParameterName = "pPonto";
                    Param.Value = this.PONTO;
                    cmd.Parameters.Add(Param);
                    // If no descponto row matches the point, ExecuteScalar returns null, read as
                    // an empty text.
                    return Convert.ToString(cmd.ExecuteScalar());
                }
                return "";
            }
        }


        /// <summary>
        /// Creates a sampling point through PKGBELTATIA.CRIAPONTO and returns it loaded from the
        /// session. A pCodPonto of 0 lets the procedure choose the key; any other value is sent as
        /// the requested key. If no distribution network exists for the component and client, one
        /// is created and committed first, so that commit has already happened even if the
        /// procedure later fails.
        /// </summary>
        public static PontoColeta CriaPontoColeta(XPObjectSpace ObjSpace, DbCommand Comando,
                                                                   Empresa EmpresaSolicitante,
                                                                   string IdentificaçãoPonto, string Complemento,
                                                                   TCLASSE Classe, COMPDIST CompDist ,Empresa CodBusinessPessoa, int codTipoAmostra,
                                                                   decimal pCodPonto)
        {


            // These checks run before anything is written, so invalid input fails without creating
            // a network or a point.
            if (Classe == null)
                throw new Exception("Elemento não informado na matriz");
            if (CompDist == null)
                throw new Exception("Componente não informado na matriz");
            if (EmpresaSolicitante.Identificacao.Trim() == string.Empty)
                throw new Exception("Nome do cliente solciitante não cadastrado");

            // An existing distribution network for this component and requesting company is reused
            // when found.
            RedeDist dist = RedeDist.Localiza(ObjSpace, CompDist, EmpresaSolicitante);

            if (dist == null)
            {
                dist = new RedeDist(ObjSpace.Session);
                // The description is cut to 50 characters. Example: a 70-character name keeps its
                // first 50, and a 20-character name is kept whole.
                dist.DESCREDEDIST = EmpresaSolicitante.Identificacao.Substring(0, Math.Min(50, EmpresaSolicitante.Identificacao.Length));
                dist.CODCOMPDIST = CompDist;
                dist.Save();
                // This commit happens before the procedure runs, so the new network remains even
                // if a later step throws.
                ObjSpace.CommitChanges();

            }

            // The setting must hold an integer organogram key, or Convert.ToInt32 throws.
            string idOrganog = CFGNetC.ObterValor(ObjSpace, "PONTOPADRAO_CODORGANOG");
            if (string.IsNullOrEmpty(idOrganog)) { throw new Exception("Parâmetro PONTOPADRAO_CODORGANOG não configurado"); }

            Organog Org = ObjSpace.Session.GetObjectByKey<Organog>(Convert.ToInt32(idOrganog));
            if (Org == null) { throw new Exception("Organograma não encotrado"); }

            Comando.CommandType = CommandType.StoredProcedure;
            Comando.CommandText = @"PKGBELTATIA.CRIAPONTO";
            Comando.Parameters.Clear();

            DbParameter Param = Comando.CreateParameter();
            Param.ParameterName = "pPonto";

            // A value of 0 is sent as null.
            if (pCodPonto == 0)
                Param.Value = DBNull.Value;
            else
                Param.Value = pCodPonto;

            ((OracleParameter)Param).OracleType = OracleType.Number;
            // The parameter is input and output, so the procedure can write back the key of the
            // point it created, which is read at the end. The cast to OracleParameter requires a
            // command from System.Data.OracleClient.
            Param.Direction = ParameterDirection.InputOutput;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            // The procedure opens this output cursor, but this method never reads it.
            Param.ParameterName = "pRowSelect";
            Param.Direction = ParameterDirection.Output;
            
            ((OracleParameter)Param).OracleType = OracleType.Cursor;
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

           

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodMunicipio";
            // The municipality is sent only when the address, district and municipality are all
            // present. Otherwise it is sent as null.
            if (EmpresaSolicitante.Endereco != null && EmpresaSolicitante.Endereco.CodBairro != null && EmpresaSolicitante.Endereco.CodBairro.CodMunicipio != null)
                Param.Value = EmpresaSolicitante.Endereco.CodBairro.CodMunicipio.CodMunicipio;
            else
                Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodArea";
            // The area is always sent as 0.
            Param.Value = 0;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodBairro";
            if (EmpresaSolicitante.Endereco != null && EmpresaSolicitante.Endereco.CodBairro != null)
                Param.Value = EmpresaSolicitante.Endereco.CodBairro.CodBairro;
            else
                Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pIdentPonto";
            Param.Value = IdentificaçãoPonto;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodLogra";
            if (EmpresaSolicitante.Endereco != null && EmpresaSolicitante.Endereco.CodLogra != null)
                Param.Value = EmpresaSolicitante.Endereco.CodLogra.CodLogra;
            else
                Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pNumero";
            if (EmpresaSolicitante.Endereco != null)
                Param.Value = EmpresaSolicitante.Endereco.Numero;
            else
                Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pNumQuadra";
            // The block number and the guide reference are always sent as empty strings.
            Param.Value = string.Empty;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pRefGuia";
            Param.Value = string.Empty;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pComplementoPonto";
            Param.Value = Complemento;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodRedeDist";
            Param.Value = dist.CODREDEDIST;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCdClasse";
            Param.Value = Classe.CDCLASSE;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodOrganog";
            Param.Value = Org.CODORGANOG;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodSetorAbast";
            // The supply sector comes from the requesting company's getSetorAbast with true.
            Param.Value = EmpresaSolicitante.getSetorAbast(true);
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pConsStatusPto";
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCoordX";
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCoordY";
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pRGIJallaza";
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            // Fixed system code "B" and module name "BeltaTia" are sent with every point.
            Param.ParameterName = "pCodSistema";
            Param.Value = "B";
            Comando.Parameters.Add(Param);


            Param = Comando.CreateParameter();
            Param.ParameterName = "pModulo";
            Param.Value = "BeltaTia";
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pPosto";
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodTipoAmostra";
            Param.Value = codTipoAmostra;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodInst";
            Param.Value = DBNull.Value;
            Comando.Parameters.Add(Param);

            Param = Comando.CreateParameter();
            Param.ParameterName = "pCodBusinessPessoa";
            // The business entity comes from the separate CodBusinessPessoa argument, not from the
            // requesting company.
            Param.Value = CodBusinessPessoa.CodBusinessPessoa;
            Comando.Parameters.Add(Param);

            // The procedure runs on the connection and transaction that the caller set on Comando.
            Comando.ExecuteNonQuery();

            // The point is loaded in the object space's session by the key returned in pPonto. If
            // no row has that key, GetObjectByKey returns null.
            return ObjSpace.Session.GetObjectByKey<PontoColeta>(Comando.Parameters["pPonto"].Value);
        }
    }
}
