/*
 * Holds the inputs for creating samples: event plan, proposal, service order, matrix, items,
 * analyses, sample count and execution date. The responsible user and team are read through the
 * service order rather than stored. Assigning Analises rebuilds the in-memory analysis sheet,
 * which callers read back through dtPlanilhaAnalises. OnGetProps forwards a request to whatever
 * handlers are attached to GetProps.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Data;

namespace BeltaTia.Module
{
    /// <summary>
    /// Non-persistent parameter holder for creating samples. The analysis sheet is an in-memory
    /// table keyed by analysis code.
    /// </summary>
    [NonPersistent]
    public class CriarAmostrasOBJ : ICriaAmostras
    {
        /// <summary>
        /// Handlers are attached by callers and run only when OnGetProps is called.
        /// </summary>
        public event GetPropsHandler GetProps;

        public CriarAmostrasOBJ()
        {
            // The schema is built before any Analises assignment, and the setter writes to these
            // column names, so renaming a column here breaks that setter at run time.
            _dtPlanilhaAnalises = new DataTable();
            _dtPlanilhaAnalises.Columns.Add("CODANALI", typeof(int));
            _dtPlanilhaAnalises.Columns.Add("DESCANALI", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("DESCLAB", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("DESCGRUANALI", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("TIPOFRASCO", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("FRASCO", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("FRASCOCOMPLETO", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("DESCFRASCO", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("QTDETIQ", typeof(int));
            _dtPlanilhaAnalises.Columns.Add("ETIQUETA", typeof(string));
            _dtPlanilhaAnalises.Columns.Add("GRUANALI", typeof(int));
            _dtPlanilhaAnalises.Columns.Add("CODTIPOPRESERV", typeof(int));
            _dtPlanilhaAnalises.Columns.Add("CODLAB", typeof(int));
            _dtPlanilhaAnalises.Columns.Add("POSTO", typeof(int));
            // CODANALI is the primary key, so adding the same analysis twice throws.
            _dtPlanilhaAnalises.PrimaryKey =
                new DataColumn[] { _dtPlanilhaAnalises.Columns["CODANALI"] };
        }

        public void OnGetProps(EventArgsGetProps e)
        {
            // With no handler attached the call does nothing; the null check keeps it from
            // throwing NullReferenceException.
            if (GetProps != null)
                GetProps(this, e);
        }

        DataTable _dtPlanilhaAnalises;
        /// <summary>
        /// Returns the same table instance every time, so rows a caller adds or edits stay until
        /// the next Analises assignment clears them.
        /// </summary>
        public DataTable dtPlanilhaAnalises
        {
            get
            {
                return _dtPlanilhaAnalises;
            }
        }

        EventoPlanejamento _CodEventoPlanejamento;
        public EventoPlanejamento CodEventoPlanejamento
        {
            get
            {
                return _CodEventoPlanejamento;
            }
            set
            {
                _CodEventoPlanejamento = value;
            }
        }

        Proposta _CodProposta;
        public Proposta CodProposta
        {
            get
            {
                return _CodProposta;
            }
            set
            {
                _CodProposta = value;
            }
        }

        OrdemServico _CodOrdemServico;
        public OrdemServico CodOrdemServico
        {
            get
            {
                return _CodOrdemServico;
            }
            set
            {
                _CodOrdemServico = value;
            }
        }

        Matriz _CodMatriz;
        public Matriz CodMatriz
        {
            get
            {
                return _CodMatriz;
            }
            set
            {
                _CodMatriz = value;
            }
        }

        /// <summary>
        /// Uses the first team of the order's responsible user; null when there is no order, no
        /// user or no team.
        /// </summary>
        public Equipe CodEquipe
        {
            get
            {
                // The order of the Equipes collection decides which team is used. A user with two
                // teams yields only the first.
                if ((ResponsavelOS != null) && (ResponsavelOS.Equipes != null)
                    && (ResponsavelOS.Equipes.Count > 0))
                    return ResponsavelOS.Equipes[0].CODEQUIPE;
                return null;
            }
        }

        public Usuario ResponsavelOS
        {
            get
            {
                // Derived on each read, so changing CodOrdemServico also changes ResponsavelOS and
                // CodEquipe.
                if (CodOrdemServico != null)
                    return CodOrdemServico.ResponsavelOS;
                return null;
            }
        }

        List<ItemOBJ> _Itens;
        public List<ItemOBJ> Itens
        {
            get
            {
                return _Itens;
            }
            set
            {
                _Itens = value;
            }
        }

        List<IAnaliMetodo> _Analises;
        public List<IAnaliMetodo> Analises
        {
            get
            {
                return _Analises;
            }
            // Each assignment replaces the table's rows with the new list. A null list throws in
            // the foreach.
            set
            {
                _Analises = value;
                // _Analises already holds the new list before the rows are rebuilt. If a later
                // step throws, the table keeps only the rows added so far. For example, two
                // entries with code 5 fail at the second Rows.Add because of the key.
                dtPlanilhaAnalises.Rows.Clear();
                foreach (var analiMetodo in _Analises)
                {
                    DataRow dr = dtPlanilhaAnalises.NewRow();
                    dr.BeginEdit();
                    // Convert.ToInt32 throws if the code does not fit in an int or cannot be
                    // converted.
                    dr["CODANALI"] = Convert.ToInt32(analiMetodo.Analise.CODANALI);
                    dr["DESCANALI"] = analiMetodo.Analise.DESCANALI;
                    // Group is left empty here; the other columns beyond code and description also
                    // stay unset.
                    dr["GRUANALI"] = DBNull.Value;
                    dr.EndEdit();
                    dtPlanilhaAnalises.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Nothing here rejects zero or negative counts.
        /// </summary>
        int _QtdeAmostras;
        public int QtdeAmostras
        {
            get
            {
                return _QtdeAmostras;
            }
            set
            {
                _QtdeAmostras = value;
            }
        }

        /// <summary>
        /// Stays DateTime.MinValue until a value is assigned.
        /// </summary>
        DateTime _DataExecucao;
        public DateTime DataExecucao
        {
            get
            {
                return _DataExecucao;
            }
            set
            {
                _DataExecucao = value;
            }
        }

        public void Validar()
        {
            
        }
    }
}
