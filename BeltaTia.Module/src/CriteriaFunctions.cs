/*
 * Supplies two custom criteria functions, CodOrganogUsu and UnidadeAtual, that criteria text can
 * call by name to get an integer tied to the logged-on user. Each one ignores its operands, casts
 * SecuritySystem.CurrentUser to Usuario and returns 0 when the cast gives null.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using Microsoft.Win32;

namespace BeltaTia.Module
{
    class CodOrganogUsu : ICustomFunctionOperator
    {
        public string Name
        {
            get { return "CodOrganogUsu"; }
        }

        public object Evaluate(params object[] operands)
        {
            return GetOrganog();
        }
        /// <summary>
        /// Being static, this can be called without an operator instance; Evaluate only forwards
        /// here and returns the result boxed as object.
        /// </summary>
        public static object GetOrganog()
        {
            Usuario u = SecuritySystem.CurrentUser as Usuario;
            if (u == null)
            {
                return 0;
            }
            else
            {
                return u.CodOrganog;
            }
        }

        /// <summary>
        /// Reports int for any operand types, which fits the 0 fallback returned when no Usuario is
        /// logged on.
        /// </summary>
        public Type ResultType(params Type[] operands)
        {
            return typeof(int);
        }
    }

    class UnidadeAtual : ICustomFunctionOperator
    {
        public string Name
        {
            get { return "UnidadeAtual"; }
        }

        public object Evaluate(params object[] operands)
        {
            Usuario u = SecuritySystem.CurrentUser as Usuario;
            if (u == null)
            {
                return 0;
            }
            else
            {
                return u.UN.CodBusinessPessoa;
            }
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(int);
        }
    }
}
