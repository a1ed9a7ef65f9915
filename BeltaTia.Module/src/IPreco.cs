/*
 * Pricing members: a mode choosing fixed or cost base, cost, integer margin, fixed price, tax, and
 * a method returning a Type.
 */
using System;

namespace BeltaTia.Module
{
    public interface IPreco
    {
        BasePreco ModoPreco { get; set; }
        decimal Custo { get; set; }
        int Margem { get; set; }
        decimal PrecoFixo { get; set; }
        decimal Imposto { get; set; }
        Type TipoItemProposta();
    }
}
