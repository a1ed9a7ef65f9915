/*
 * Contact data that ModeloEmail reads to fill email tags and approval links.
 */
namespace BeltaTia.Module
{
    public interface IContato
    {
        string Cargo { get; set; }
        string Nome { get; }
        string Email { get; }
        bool AprovaProposta { get; }
    }
}
