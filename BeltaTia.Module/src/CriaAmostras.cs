/*
 * Copies the six sample-creation values (proposal, matrix, items, analyses, sample count and
 * service order) from one ICriaAmostras to another, overwriting whatever the destination held.
 */
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using UserFriendlyID;

namespace BeltaTia.Module
{
    public static class CriaAmostras {
        public static void Copy(ICriaAmostras source, ICriaAmostras dest ) 
        {
            dest.CodProposta = source.CodProposta;
            dest.CodMatriz = source.CodMatriz;
            dest.Itens = source.Itens;
            dest.Analises = source.Analises;
            dest.QtdeAmostras = source.QtdeAmostras;
            dest.CodOrdemServico = source.CodOrdemServico;
        }
    }
}
