/*
 * Lets a caller report by name which property changed; RPProdutos implements it.
 */
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using TalnerenLib;

namespace BeltaTia.Module
{
    public interface IPropertyChanged
    {
        void ChangedProperty(string propertyName);
    }
}
