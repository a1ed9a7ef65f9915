// Stand-in for XtraReports reports, bands, controls and parameters (no renderer): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public Parameter() { Type = typeof(string); }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
        public override string ToString() { return Name + " = " + Value; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
        public Parameter this[string name] { get { return this.FirstOrDefault(p => p.Name == name); } }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XRControl
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Band Band { get; internal set; }
        public XtraReport Report { get { return Band == null ? null : Band.Report; } }
        internal virtual void WriteLayout(XElement e) { }
        internal virtual void ReadLayout(XElement e) { }
        public override string ToString() { return GetType().Name + " " + Name; }
    }

    public class XRLabel : XRControl { }

    public class SubreportBase : XRControl
    {
        public XtraReport ReportSource { get; set; }
        internal override void WriteLayout(XElement e) { if (ReportSource != null) e.Add(ReportSource.ToXml()); }
        internal override void ReadLayout(XElement e)
        {
            XElement r = e.Element("Report");
            ReportSource = r == null ? null : XtraReport.FromXml(r);
        }
    }

    public class XRSubreport : SubreportBase { }

    // Adding a control moves it: it leaves the band it was in.
    public class XRControlCollection : Collection<XRControl>
    {
        readonly Band owner;
        public XRControlCollection(Band owner) { this.owner = owner; }
        public XRControl this[string name] { get { return this.FirstOrDefault(c => c.Name == name); } }
        public void AddRange(XRControl[] controls) { foreach (XRControl c in controls) Add(c); }
        protected override void InsertItem(int index, XRControl item)
        {
            if (item.Band != null) item.Band.Controls.Remove(item);
            item.Band = owner;
            base.InsertItem(Math.Min(index, Count), item);
        }
        protected override void SetItem(int index, XRControl item)
        {
            this[index].Band = null;
            if (item.Band != null && item.Band != owner) item.Band.Controls.Remove(item);
            item.Band = owner;
            base.SetItem(index, item);
        }
        protected override void RemoveItem(int index) { this[index].Band = null; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (XRControl c in this) c.Band = null; base.ClearItems(); }
    }

    public abstract class Band
    {
        protected Band() { Controls = new XRControlCollection(this); }
        public string Name { get; set; }
        public XRControlCollection Controls { get; private set; }
        public XtraReport Report { get; internal set; }
        public override string ToString() { return GetType().Name + " " + Name; }
    }
    public class DetailBand : Band { }
    public class ReportHeaderBand : Band { }
    public class ReportFooterBand : Band { }
    public class PageHeaderBand : Band { }
    public class PageFooterBand : Band { }

    public class BandCollection : Collection<Band>
    {
        readonly XtraReport owner;
        public BandCollection(XtraReport owner) { this.owner = owner; }
        public Band this[string name] { get { return this.FirstOrDefault(b => b.Name == name); } }
        protected override void InsertItem(int index, Band item) { item.Report = owner; base.InsertItem(index, item); }
        protected override void SetItem(int index, Band item) { this[index].Report = null; item.Report = owner; base.SetItem(index, item); }
        protected override void RemoveItem(int index) { this[index].Report = null; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (Band b in this) b.Report = null; base.ClearItems(); }
    }

    // The layout is kept as XML (bands, controls, parameters, subreports); CreateDocument lists the rows.
    public class XtraReport
    {
        public XtraReport() { Bands = new BandCollection(this); Parameters = new ParameterCollection(); }
        public string Name { get; set; }
        public BandCollection Bands { get; private set; }
        public ParameterCollection Parameters { get; private set; }
        public object DataSource { get; set; }
        public string FilterString { get; set; }
        public IList Rows { get; private set; }

        protected virtual IEnumerable GetSourceRows()
        {
            var ls = DataSource as IListSource;
            return ls != null ? ls.GetList() : DataSource as IEnumerable ?? new object[0];
        }

        // The data source's rows that fit FilterString; "?Name" in it reads the report parameter Name.
        public void CreateDocument()
        {
            List<object> rows = GetSourceRows().Cast<object>().ToList();
            CriteriaOperator filter = CriteriaOperator.Parse(FilterString);
            if (!ReferenceEquals(filter, null))
            {
                Func<string, object> old = EvaluatorHooks.ResolveParameter;
                EvaluatorHooks.ResolveParameter = n => { Parameter p = Parameters[n]; return p != null ? p.Value : old == null ? null : old(n); };
                try { rows = new ExpressionEvaluator(filter).Filter(rows).Cast<object>().ToList(); }
                finally { EvaluatorHooks.ResolveParameter = old; }
            }
            Rows = rows;
        }

        /// <summary>
        /// The stream receives this stub's own XML tree, which its LoadLayout reads back. This is
        /// not the REPX layout that the real XtraReport SaveLayout writes, so layouts saved by the
        /// stub and by the real library cannot be loaded by the other.
        /// </summary>
        public void SaveLayout(Stream stream) { new XDocument(ToXml()).Save(stream); }
        public void LoadLayout(Stream stream) { ReadXml(XDocument.Load(stream).Root); }

        internal XElement ToXml()
        {
            var e = new XElement("Report", new XAttribute("Class", GetType().Name), new XAttribute("Name", Name ?? ""));
            if (!string.IsNullOrEmpty(FilterString)) e.Add(new XAttribute("FilterString", FilterString));
            WriteLayout(e);
            foreach (Parameter p in Parameters)
                e.Add(new XElement("Parameter", new XAttribute("Name", p.Name ?? ""), new XAttribute("Type", p.Type == null ? "" : p.Type.FullName),
                    p.Value is IConvertible ? new XAttribute("Value", Convert.ToString(p.Value, CultureInfo.InvariantCulture)) : null));
            foreach (Band b in Bands)
                e.Add(new XElement("Band", new XAttribute("Kind", b.GetType().Name), new XAttribute("Name", b.Name ?? ""),
                    b.Controls.Select(c =>
                    {
                        var ce = new XElement("Control", new XAttribute("Kind", c.GetType().Name), new XAttribute("Name", c.Name ?? ""));
                        if (c.Text != null) ce.Add(new XAttribute("Text", c.Text));
                        c.WriteLayout(ce);
                        return ce;
                    })));
            return e;
        }

        internal static XtraReport FromXml(XElement e)
        {
            Type t = FindType((string)e.Attribute("Class"), typeof(XtraReport).Namespace) ?? FindType((string)e.Attribute("Class"), "DevExpress.ExpressApp.Reports");
            var r = (XtraReport)Activator.CreateInstance(t ?? typeof(XtraReport));
            r.ReadXml(e);
            return r;
        }

        void ReadXml(XElement e)
        {
            Name = (string)e.Attribute("Name");
            FilterString = (string)e.Attribute("FilterString");
            ReadLayout(e);
            Parameters.Clear();
            foreach (XElement pe in e.Elements("Parameter"))
            {
                Type type = ResolveType((string)pe.Attribute("Type")) ?? typeof(string);
                string v = (string)pe.Attribute("Value");
                object value = v == null ? null : type.IsEnum ? Enum.Parse(type, v) : Convert.ChangeType(v, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
                Parameters.Add(new Parameter { Name = (string)pe.Attribute("Name"), Type = type, Value = value });
            }
            Bands.Clear();
            foreach (XElement be in e.Elements("Band"))
            {
                var band = (Band)Activator.CreateInstance(FindType((string)be.Attribute("Kind"), typeof(Band).Namespace) ?? typeof(DetailBand));
                band.Name = (string)be.Attribute("Name");
                foreach (XElement ce in be.Elements("Control"))
                {
                    var c = (XRControl)Activator.CreateInstance(FindType((string)ce.Attribute("Kind"), typeof(Band).Namespace) ?? typeof(XRControl));
                    c.Name = (string)ce.Attribute("Name");
                    c.Text = (string)ce.Attribute("Text");
                    c.ReadLayout(ce);
                    band.Controls.Add(c);
                }
                Bands.Add(band);
            }
        }
        internal virtual void WriteLayout(XElement e) { }
        internal virtual void ReadLayout(XElement e) { }

        static Type FindType(string name, string ns) { return string.IsNullOrEmpty(name) ? null : typeof(XtraReport).Assembly.GetType(ns + "." + name); }
        internal static Type ResolveType(string fullName)
        {
            return string.IsNullOrEmpty(fullName) ? null : Type.GetType(fullName) ?? DevExpress.ExpressApp.DC.ReflectionUtils.FindType(fullName);
        }
        public override string ToString() { return Name; }
    }
}
