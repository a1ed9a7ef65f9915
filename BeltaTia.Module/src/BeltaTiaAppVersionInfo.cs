using System.Reflection;
using DevExpress.ExpressApp;
using System.Security.Cryptography;

namespace BeltaTia.Module {
    /// <summary>
    /// Application identity constants. The version string is fixed at compile time.
    /// </summary>
    public static class BeltaTiaAppVersionInfo {
        public const string cAppName = "BeltaTia";

        public const string cAppVersao = "10.5.4.2";

        public const string cAppProduto = "UniLIMS";
        public const string cEmpresa = "Talneren";
        public const string cCopyright = "Copyright © " + cEmpresa + ": 2011 - 2025";
    }
}
