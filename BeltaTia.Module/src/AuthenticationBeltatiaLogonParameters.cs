/*
 * Logon parameters for the standard user-name and password authentication, extended with a Server
 * string that generated editors do not show.
 */
using System;
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo;
using System.ComponentModel;

namespace BeltaTia.Module
{
    [Serializable, NonPersistent]
    public class AuthenticationBeltatiaLogonParameters : AuthenticationStandardLogonParameters
    {
        public AuthenticationBeltatiaLogonParameters()
        {
        }

        [Browsable(false)]
        public string Server { get; set; }
    }
}
