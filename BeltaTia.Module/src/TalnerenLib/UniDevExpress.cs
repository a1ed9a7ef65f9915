// The maker's TalnerenLib helper for non-persistent objects, written from its caller in BeltaTia.
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;

namespace TalnerenLib.DevExpress
{
    public static class UniDevExpress
    {
        /// <summary>
        /// Creates a non-persistent object for use with the object space: a (Session) constructor gets the
        /// space's session, otherwise the parameterless constructor is used.
        /// </summary>
        public static object CreateNonPersistentObject(Type type, IObjectSpace os)
        {
            XPObjectSpace xpos = os as XPObjectSpace;
            if (xpos != null && type.GetConstructor(new[] { typeof(global::DevExpress.Xpo.Session) }) != null)
                return Activator.CreateInstance(type, xpos.Session);
            return Activator.CreateInstance(type);
        }
    }
}
