/*
 * Persists a collected sample: its collection point, collection and arrival timestamps, a
 * one-character status code, a plan code and a collector. New samples come from CriaAmostra, which
 * runs a stored procedure on a caller-supplied command and then loads the row that procedure
 * produced through the XPO session, so the procedure supplies the key. ItensDesc and StatusOS both
 * walk the OsItemOBJExecAmostras association: one lists item descriptions, the other rolls their
 * executed and billed flags into one status. NumAmostra, DESCSTATUSAMO, ItensDesc and StatusOS are
 * computed on each read and are not stored.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using System.Data.Common;
using System.Data;
using DevExpress.Xpo.DB;
using TalnerenLib;

namespace BeltaTia.Module {
    [OptimisticLocking(false), DeferredDeletion(false), DefaultProperty("NumAmostra")]
    public class Amostra : XPCustomObject {
        public Amostra(Session session) : base(session) {
        }
        /// <summary>
        /// Key(false) turns off key generation, so XPO never fills this value; CriaAmostra obtains
        /// it from the procedure's output parameter.
        /// </summary>
        private decimal _AMOSTRA;
        [Browsable(false), Size(15), Key(false)]
        public decimal AMOSTRA {
            get {
                return _AMOSTRA;
            }
            set {
                SetPropertyValue("AMOSTRA", ref _AMOSTRA, value);
            }
        }

        /// <summary>
        /// Splits the key's text into two pieces. The characters from index 7 onward go through
        /// UniStringUtils.RemoverZerosEsquerda, followed by a slash and the first four characters.
        /// For key text 202400000000123 the pieces are 00000123 and 2024. Text shorter than eight
        /// characters makes Substring(7) throw.
        /// </summary>
        [NonPersistent]
        public string NumAmostra {
            get {
                return string.Format("{0}/{1}", UniStringUtils.RemoverZerosEsquerda(AMOSTRA.ToString().Substring(7)), AMOSTRA.ToString().Substring(0, 4));
            }
        }

        private PontoColeta _PONTO;
        public PontoColeta PONTO {
            get {
                return _PONTO;
            }
            set {
                SetPropertyValue<PontoColeta>("PONTO", ref _PONTO, value);
            }
        }
        [Custom("DisplayFormat", "d")]
        private System.DateTime _DATACOLETA;
        public System.DateTime DATACOLETA {
            get {
                return _DATACOLETA;
            }
            set {
                SetPropertyValue("DATACOLETA", ref _DATACOLETA, value);
            }
        }
        [Custom("DisplayFormat", "t")]
        private System.DateTime _HORACOLETA;
        public System.DateTime HORACOLETA {
            get {
                return _HORACOLETA;
            }
            set {
                SetPropertyValue("HORACOLETA", ref _HORACOLETA, value);
            }
        }
        [Custom("DisplayFormat", "d")]
        private System.DateTime _DATACHEGADA;
        public System.DateTime DATACHEGADA {
            get {
                return _DATACHEGADA;
            }
            set {
                SetPropertyValue("DATACHEGADA", ref _DATACHEGADA, value);
            }
        }
        [Size(1)]
        private string _STATUSAMO;
        public string STATUSAMO {
            get { return _STATUSAMO; }
            set {
                SetPropertyValue<string>("STATUSAMO", ref _STATUSAMO, value);
            }
        }

        private decimal _CODPLANCOLET;
        [Size(15)]
        public decimal CODPLANCOLET {
            get {
                return _CODPLANCOLET;
            }
            set {
                SetPropertyValue("CODPLANCOLET", ref _CODPLANCOLET, value);
            }
        }

        /// <summary>
        /// Searches Constantes on every read for a row with GruConsts 5 and Abrev equal to
        /// STATUSAMO. With no match the result is an empty string, not null.
        /// </summary>
        [NonPersistent]
        public string DESCSTATUSAMO {
            get {
                Constantes c = Session.FindObject<Constantes>(CriteriaOperator.Parse("GruConsts = 5 and Abrev = ?", STATUSAMO));
                if (c != null)
                    return c.DescConst;
                else
                    return "";
            }
        }

        private Usuario _Coletor;
        public Usuario Coletor {
            get { return _Coletor; }
            set { SetPropertyValue<Usuario>("Coletor", ref _Coletor, value); }
        }

        /// <summary>
        /// Inserts a sample through the INSERE_AMOSTRA stored procedure and returns it loaded from
        /// ObjSpace's session. Comando's type, text and parameters are overwritten, and
        /// ExecuteNonQuery needs its connection to be open. Ponto must not be null, because its
        /// PONTO value is read for pPonto.
        /// </summary>
        public static Amostra CriaAmostra(XPObjectSpace ObjSpace, DbCommand Comando, PontoColeta Ponto, DateTime DataAmostra, DateTime HoraAmostra, decimal Planilha,decimal CodMatriz, string Detalhes) {

            Comando.CommandType = CommandType.StoredProcedure;
            Comando.CommandText = "INSERE_AMOSTRA";
            // Clearing drops any parameters left from an earlier use of the same command, which
            // would otherwise be sent as well.
            Comando.Parameters.Clear();
            DbParameter param = Comando.CreateParameter();
            param.ParameterName = "pModulo";
            param.Value = "BeltaTia";
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pPosto";
            param.Value = DBNull.Value;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pRegistro";
            param.Value = -1;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pPonto";
            param.Value = Ponto.PONTO;
            Comando.Parameters.Add(param);

            // HoraAmostra fills both pHoraColeta and pHoraChegada.
            param = Comando.CreateParameter();
            param.ParameterName = "pHoraColeta";
            param.Value = HoraAmostra;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            // .Date cuts the collection date to midnight, while pDataChegada gets DataAmostra
            // unchanged, time included.
            param.ParameterName = "pDataColeta";
            param.Value = DataAmostra.Date;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pHoraChegada";
            param.Value = HoraAmostra;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pDataChegada";
            param.Value = DataAmostra;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pCodPlanColet";
            param.Value = Planilha;
            Comando.Parameters.Add(param);

            // pOrgAmostra, pStatusAmo and pIR get the same fixed codes on every call; pPosto, pTP
            // and pConsClima are sent as database nulls.
            param = Comando.CreateParameter();
            param.ParameterName = "pOrgAmostra";
            param.Value = "P";
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pStatusAmo";
            param.Value = "C";
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pIR";
            param.Value = "A";
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pTP";
            param.Value = DBNull.Value;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pConsClima";
            param.Value = DBNull.Value;
            Comando.Parameters.Add(param);

            // pAmostra sends no value in. It is declared a Decimal output so the procedure can
            // return the new sample's key.
            param = Comando.CreateParameter();
            param.ParameterName = "pAmostra";
            param.Direction = ParameterDirection.Output;
            param.DbType = DbType.Decimal;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pCODMATRIZ";
            param.Value = CodMatriz;
            Comando.Parameters.Add(param);

            param = Comando.CreateParameter();
            param.ParameterName = "pDetalhes";
            param.Value = Detalhes;
            Comando.Parameters.Add(param);

            Comando.ExecuteNonQuery();
            // Output values are filled only after ExecuteNonQuery returns, so the key is read
            // here. The cast to decimal requires the procedure to have set it.
            return ObjSpace.Session.GetObjectByKey<Amostra>((decimal)Comando.Parameters["pAMOSTRA"].Value);
        }

        [Association("OsItemOBJExecAmostra-Amostra")]
        public XPCollection<OsItemOBJExecAmostra> OsItemOBJExecAmostras {
            get {
                return GetCollection<OsItemOBJExecAmostra>("OsItemOBJExecAmostras");
            }
        }

        /// <summary>
        /// Rows of OrdemServicoAmostra linked through the OrdemServicoAmostra-Amostra association;
        /// nothing in this class reads it.
        /// </summary>
        [Association("OrdemServicoAmostra-Amostra")]
        public XPCollection<OrdemServicoAmostra> OrdemServicoAmostra {
            get { 
                return GetCollection<OrdemServicoAmostra>("OrdemServicoAmostra"); 
            }
        }

        /// <summary>
        /// Joins the items' commercial object descriptions in ascending order of that description,
        /// separated by a comma and a space. Two items with descriptions A and B give A, B; no
        /// items give an empty string.
        /// </summary>
        [NonPersistent]
        public string ItensDesc {
            get {
                string ret = "";
                OsItemOBJExecAmostras.Sorting.Add(new SortProperty("CodOrdemServicoItemOBJ.NumItemOBJ.CodItemOBJ.CodOBJComercial.DescOBJComercial", SortingDirection.Ascending));
                foreach (OsItemOBJExecAmostra item in OsItemOBJExecAmostras) {
                    // The separator goes before each description after the first, so none is left
                    // at the end.
                    if (ret != "")
                        ret = ret + ", ";
                    ret = ret + item.CodOrdemServicoItemOBJ.NumItemOBJ.CodItemOBJ.CodOBJComercial.DescOBJComercial;
                }
                return ret;
            }
        }
        /// <summary>
        /// With no items, there are no executed ones, so the result is Pendente. Faturada is
        /// checked before Executada, so a fully executed and fully billed sample counts as
        /// Faturada; a sample with items not yet billed never does.
        /// </summary>
        [NonPersistent, VisibleInDetailView(false), VisibleInListView(false), VisibleInLookupListView(false)]
        public StatusOrdemServico StatusOS {
            get {
                long total_executadas = 0;
                long total_faturadas = 0;
                long total = 0;
                // Executed and billed are counted independently, so an item can count as billed
                // without being executed.
                foreach (OsItemOBJExecAmostra item in OsItemOBJExecAmostras) {
                    total++;
                    if (item.Executado)
                        total_executadas++;
                    if (item.Faturado)
                        total_faturadas++;
                }
                // With three items: none executed gives Pendente even if some are billed; all
                // three billed gives Faturada; three executed and two billed gives Executada; one
                // executed and none billed gives Executando.
                if (total_executadas == 0)
                    return StatusOrdemServico.Pendente;
                else if (total_faturadas == total)
                    return StatusOrdemServico.Faturada;
                else if (total_executadas == total)
                    return StatusOrdemServico.Executada;

                return StatusOrdemServico.Executando;
            }
        }
    }
}
