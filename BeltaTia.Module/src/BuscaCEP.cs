/*
 * Looks up VCEP postal-code rows by CEP through XPO. Buscar strips hyphens and surrounding spaces
 * and returns a collection bound to the caller's session, while PegaCriteria builds only the
 * equality criteria and strips hyphens alone.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering;
namespace BeltaTia.Module
{
    public static class BuscaCEP
    {
        public static XPCollection<VCEP> Buscar(string CEP, XPObjectSpace ObjectSpace)
        {
            //Retira as formatações do CEP
            CEP = CEP.Replace("-", string.Empty);
            CEP = CEP.Trim();
            XPCollection<VCEP> lsRetorno = new XPCollection<VCEP>(ObjectSpace.Session);
            lsRetorno.Criteria = CriteriaOperator.Parse("CEP = ?", CEP);
            return lsRetorno;
        }
        public static CriteriaOperator PegaCriteria(string CEP)
        {
            return new BinaryOperator("CEP", CEP.Replace("-", string.Empty));
        }
    }
}
