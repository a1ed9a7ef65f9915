/*
 * Property-only attribute that carries one flag, set in the constructor and changeable later
 * through its setter.
 */
namespace BeltaTia.Module {
    using System;
    using DevExpress.Xpo;
    using DevExpress.ExpressApp;
    using DevExpress.Persistent.Base;
    using DevExpress.Persistent.BaseImpl;
    using DevExpress.Data.Filtering;
    using System.Security.Cryptography;
    using DevExpress.ExpressApp.Security;

    [AttributeUsage(AttributeTargets.Property)]
    public class GenerateListViewColumnAttribute : Attribute {

        private bool _GenerateColumn;

        public GenerateListViewColumnAttribute(bool generateColumn) {
            _GenerateColumn = generateColumn;
        }

        public bool GenerateColumn {
            get {
                return _GenerateColumn;
            }
            set {
                _GenerateColumn = value;
            }
        }
    }
}
