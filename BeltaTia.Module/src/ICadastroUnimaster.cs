namespace BeltaTia.Module
{
    /// <summary>
    /// Marks records managed centrally in Unimaster: with BELTATIA_CADASTROSDOUNIMASTER = "S" they cannot
    /// be created or deleted here.
    /// </summary>
    public interface ICadastroUnimaster
    {
    }
}
