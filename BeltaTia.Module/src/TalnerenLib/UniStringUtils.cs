// The maker's TalnerenLib string helpers, written from their callers in BeltaTia.
namespace TalnerenLib
{
    public static class UniStringUtils
    {
        /// <summary>
        /// Strips the leading zeros of a number kept as text ("0000123" gives "123"); all zeros give "0".
        /// </summary>
        public static string RemoverZerosEsquerda(this string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;
            string semZeros = texto.TrimStart('0');
            return semZeros.Length == 0 ? "0" : semZeros;
        }
    }
}
