/*
 * Settable proposal, service order, matrix, item list, analysis list and quantity, plus a
 * read-only responsible user and team.
 */
namespace BeltaTia.Module
{
    using System.Collections.Generic;

    public interface ICriaAmostras
    {
        Proposta CodProposta { get; set; }
        OrdemServico CodOrdemServico { get; set; }
        Matriz CodMatriz { get; set; }
        List<ItemOBJ> Itens { get; set; }
        List<IAnaliMetodo> Analises { get; set; }

        int QtdeAmostras { get; set; }
        Usuario ResponsavelOS { get; }
        Equipe CodEquipe { get; }
    }
}
