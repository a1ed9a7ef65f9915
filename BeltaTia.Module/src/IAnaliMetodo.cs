/*
 * Pairs an ANALISE with a METODO, both readable and settable.
 */
namespace BeltaTia.Module
{
    public interface IAnaliMetodo
    {
        ANALISE Analise { get; set; }
        METODO Metodo { get; set; }
    }
}
