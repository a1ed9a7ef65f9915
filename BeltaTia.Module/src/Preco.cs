/*
 * Copies, resets and evaluates the price settings of any IPreco, and formats the evaluated price
 * as currency text.
 */
using System;
using UnicorpLib;

namespace BeltaTia.Module
{
    public static class Preco
    {
        public static void Copy(IPreco source, IPreco dest)
        {
            dest.ModoPreco = source.ModoPreco;
            dest.Margem = source.Margem;
            dest.PrecoFixo = source.PrecoFixo;
            dest.Custo = source.Custo;
            dest.Imposto = source.Imposto;
        }
        public static void Limpa(IPreco source)
        {
            source.Custo = 0;
            source.Margem = 0;
            source.ModoPreco = BasePreco.Fixo;
            source.PrecoFixo = 0;
            source.Imposto = 0;
        }
        public static decimal CalculaPreco(IPreco produto)
        {
            try
            {
                // In fixed mode the fixed price is returned; otherwise cost is grossed up for tax
                // and then margin: Custo 100, Imposto 10 and Margem 20 give 100 / 0.9 / 0.8 ≈
                // 138.89.
                if (produto.ModoPreco == BasePreco.Fixo)
                    return produto.PrecoFixo;
                else
                    return produto.Custo / (1 - produto.Imposto / 100)
                        / (1 - Convert.ToDecimal(produto.Margem) / 100);
            }
            catch
            {
                // Any exception, such as the division by zero when Imposto or Margem is 100,
                // returns 0.
                return 0;
            }
        }
        public static string PegaDescPreco(IPreco produto)
        {
            decimal vlr = CalculaPreco(produto);
            // A price that is not fixed gets the suffix "(C)" after the two-decimal currency text.
            if (produto.ModoPreco == BasePreco.Fixo)
                return string.Format("{0:c2}", vlr);
            else
                return string.Format("{0:c2} (C)", vlr);
        }
    }
}
