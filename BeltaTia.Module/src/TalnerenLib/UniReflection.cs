// The maker's TalnerenLib reflection helper, written from its caller in BeltaTia.
using System;
using System.Linq;
using System.Reflection;

namespace TalnerenLib
{
    public static class UniReflection
    {
        /// <summary>
        /// Value of the attribute named attributeName (with or without the "Attribute" suffix) on the
        /// property: the attribute's property of the same name, else its first own property; null when absent.
        /// </summary>
        public static object GetPropertyAttributeValue(Type type, string propertyName, string attributeName)
        {
            PropertyInfo property = type.GetProperty(propertyName);
            if (property == null)
                return null;
            string nome = attributeName.EndsWith("Attribute") ? attributeName.Substring(0, attributeName.Length - "Attribute".Length) : attributeName;
            Attribute atributo = property.GetCustomAttributes(true).OfType<Attribute>()
                .FirstOrDefault(a => a.GetType().Name == nome || a.GetType().Name == nome + "Attribute");
            if (atributo == null)
                return null;
            PropertyInfo valor = atributo.GetType().GetProperty(nome)
                ?? atributo.GetType().GetProperties().FirstOrDefault(p => p.DeclaringType == atributo.GetType());
            return valor == null ? null : valor.GetValue(atributo, null);
        }
    }
}
