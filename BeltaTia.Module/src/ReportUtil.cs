using System;
using System.Drawing.Printing;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp;

using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraReports.UI;

using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraReports.Parameters;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module
{
    /// <summary>
    /// Helpers for reports: copying a band from a stored report and passing values to subreports.
    /// </summary>
    public static class ReportUtil
    {
        /// <summary>
        /// Moves the controls of the band named sourceBand, in the report stored as sourceReport,
        /// into destBand. If the report is not found, nothing happens. With deleteDest the
        /// destination is cleared first, otherwise the controls are appended.
        /// </summary>
        public static void CopyBand(Band destBand, string sourceReport, string sourceBand,
                bool deleteDest)
        {
            //Pegar o report contendo o subreport
            XafReport subreport = destBand.Report as XafReport;

            //Criar um artificio para facilitar ao desenvolvedor a criação do report
            XPObjectSpace objOS = subreport.ObjectSpace as XPObjectSpace;
            
            /*Localizar o report que contenha a Band que deseja ser copiada e realizar
              o carregamento do report, o XtraReport fornecerá as bands disponiveis*/
            ReportData rd = objOS.FindObject<ReportData>
                   (CriteriaOperator.Parse("ReportName = ?", sourceReport));
            if (rd != null)
            {
                XtraReport rep = rd.LoadReport(objOS);
                for (int i = 0; i < rep.Bands.Count; i++)
                {
                    if (rep.Bands[i].Name == sourceBand)
                    {
                        if (deleteDest)
                        {
                            destBand.Controls.Clear();
                        }

                        // Walks backwards because adding a control to destBand takes it out of the
                        // source band, which shrinks the collection as the loop runs.
                        for (int j = rep.Bands[i].Controls.Count - 1; j >= 0; j--)
                        {
                            destBand.Controls.Add(rep.Bands[i].Controls[j]);
                        }
                    }

                }

            }
        }

        /*Metodo criado para realizar a manipulação do subreport e importação dos parametros da combinação dos
         razões vitais entre as empresas(contratante e solicitante) referente ao Cliente Orçamento e Proposta e 
         Analise Critica */
        public static void subreport(
            object parametro0, 
            object parametro1,
            object parametro2,
            object parametro3,
            object parametro4,
            object parametro5,
            object parametro6,
            object parametro7,
            object parametro8,
            
            object sender, PrintEventArgs e)
        {
            // Only a subreport is handled; any other sender is ignored.
            if (sender.GetType().Name == "XRSubreport")
            {
                // Indexes are fixed by the subreport's parameter order. Parameters 0, 1, 5 and 6
                // are replaced as whole objects. Others only get a value when the source is not
                // null, so a null source leaves the subreport's previous value.
                BeltatiaPessoa orcSolicit = (BeltatiaPessoa)((Parameter)parametro2).Value;
                BeltatiaPessoa orcContrat = (BeltatiaPessoa)((Parameter)parametro3).Value;
                Proposta propAlteracao = (Proposta)((Parameter)parametro4).Value;
                OBJComercial objComercial = (OBJComercial)((Parameter)parametro8).Value;
                Ramoativ ramoAtivOrcamento = (Ramoativ)((Parameter)parametro7).Value;


                (((SubreportBase)sender).ReportSource.Parameters)[0] = (Parameter)parametro0;
                (((SubreportBase)sender).ReportSource.Parameters)[1] = (Parameter)parametro1;

                (((SubreportBase)sender).ReportSource.Parameters)[5] = (Parameter)parametro5;
                (((SubreportBase)sender).ReportSource.Parameters)[6] = (Parameter)parametro6;

                if (orcSolicit != null)
                {
                    (((SubreportBase)sender).ReportSource.Parameters)[2].Value = orcSolicit.CodBusinessPessoa;
                }

                if (orcContrat != null)
                {
                    (((SubreportBase)sender).ReportSource.Parameters)[3].Value = orcContrat.CodBusinessPessoa;
                }

                if (propAlteracao != null)
                {
                    (((SubreportBase)sender).ReportSource.Parameters)[4].Value = propAlteracao.NumProposta;
                    (((SubreportBase)sender).ReportSource.Parameters)[10].Value = propAlteracao.VersaoNumero;
                    (((SubreportBase)sender).ReportSource.Parameters)[9].Value = propAlteracao.AnoProposta;
                }

                if (ramoAtivOrcamento != null)
                {
                    (((SubreportBase)sender).ReportSource.Parameters)[7].Value = ramoAtivOrcamento.DescRamoativ;
                }

                if (objComercial != null)
                {
                    (((SubreportBase)sender).ReportSource.Parameters)[8].Value = objComercial.AsAnalise.CodObjComercial;
                }

            }
        }

        //Fim Metodo



        /*Metodo criado para realizar a manipulação do subreport e importação dos parametros da combinação dos
         razões vitais entre unidade de negócio (contratante e solicitante) referente ao Cliente Orçamento e Proposta 
         Analise Critica */
        public static void subreport(
            object parametro0,
            object parametro1,
            object parametro2,
            object parametro3,
            object parametro4,

            object sender, PrintEventArgs e)
        {
            if (sender.GetType().Name == "XRSubreport")
            {
                (((SubreportBase)sender).ReportSource.Parameters)[0] = (Parameter)parametro0;
                (((SubreportBase)sender).ReportSource.Parameters)[1] = (Parameter)parametro1;

                (((SubreportBase)sender).ReportSource.Parameters)[3] = (Parameter)parametro3;
                (((SubreportBase)sender).ReportSource.Parameters)[4] = (Parameter)parametro4;

                Proposta propAlteracao = (Proposta)((Parameter)parametro2).Value;

                if (propAlteracao != null)
                {
                    (((SubreportBase)sender).ReportSource.Parameters)[2].Value = propAlteracao.CodProposta;
                }

            }
        }
        //Fim Metodo


    }


    /// <summary>
    /// Criteria function EhIntegracaoUnilims(); it ignores its operands and returns the
    /// Beltatia.IntegracaoUnilims flag as a bool.
    /// </summary>
    internal class EhIntegracaoUnilims : ICustomFunctionOperator
    {
        #region ICustomFunctionOperator Membres

        public string Name
        {
            get { return "EhIntegracaoUnilims"; }
        }

        public object Evaluate(params object[] operands)
        {
            return Value();
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }

        #endregion

        public static bool Value()
        {
            return Beltatia.IntegracaoUnilims;
        }

    }
}
