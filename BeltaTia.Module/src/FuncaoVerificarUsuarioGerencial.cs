using System;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;

namespace BeltaTia.Module
{
    /// <summary>
    /// Criteria function telling whether the current user is managerial: a Usuario whose roles let him
    /// change the business units. Without a Usuario it gives false.
    /// </summary>
    class FuncaoVerificarUsuarioGerencial : ICustomFunctionOperator
    {
        public string Name
        {
            get { return "FuncaoVerificarUsuarioGerencial"; }
        }

        public object Evaluate(params object[] operands)
        {
            if (!(SecuritySystem.CurrentUser is Usuario))
                return false;
            return SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(UnidadeDeNegocio), ObjectAccess.Write, ObjectAccessModifier.Allow));
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }
    }
}
