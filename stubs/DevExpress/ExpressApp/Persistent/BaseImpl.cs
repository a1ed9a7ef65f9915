// Stand-in for DevExpress.Persistent.BaseImpl classes (roles, permissions, files, reports, events): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Base.Security;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl
{
    [DefaultProperty("Name")]
    public class RoleBase : XPCustomObject
    {
        Guid oid; string name;
        public RoleBase(Session session) : base(session) { }
        [Key(true)] public Guid Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
        public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
        [Association("RoleBase-PersistentPermissions"), Aggregated]
        public XPCollection<PersistentPermission> PersistentPermissions { get { return GetCollection<PersistentPermission>("PersistentPermissions"); } }
        [Browsable(false)]
        public ReadOnlyCollection<IPermission> Permissions { get { return new RoleImpl().GetPermissions(PersistentPermissions.Cast<IPersistentPermission>().ToList()); } }
    }

    public class Role : RoleBase, ICustomizableRole
    {
        public Role(Session session) : base(session) { }
        /// <summary>
        /// Users is always an empty read-only list in this stub, whereas the library's Role returns
        /// the users linked to the role.
        /// </summary>
        IList<IUser> IRole.Users { get { return new List<IUser>().AsReadOnly(); } }
        public void AddPermission(IPermission permission) { PersistentPermissions.Add(new PersistentPermission(Session, permission)); }
    }

    public class PersistentPermission : XPCustomObject, IPersistentPermission
    {
        Guid oid; RoleBase role;
        readonly PersistentPermissionImpl impl = new PersistentPermissionImpl();
        public PersistentPermission(Session session) : base(session) { }
        public PersistentPermission(Session session, IPermission permission) : base(session) { impl.Permission = permission; }
        [Key(true)] public Guid Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
        [Association("RoleBase-PersistentPermissions")]
        public RoleBase Role { get { return role; } set { SetPropertyValue("Role", ref role, value); } }
        [Size(SizeAttribute.Unlimited)]
        public string SerializedPermission { get { return impl.SerializedPermission; } set { impl.SerializedPermission = value; OnChanged("SerializedPermission"); } }
        [NonPersistent]
        public IPermission Permission { get { return impl.Permission; } set { impl.Permission = value; OnChanged("SerializedPermission"); } }
        public override string ToString() { return impl.ToString(); }
    }

    [DefaultProperty("FileName")]
    public class FileData : XPCustomObject
    {
        Guid oid; string fileName = ""; int size; byte[] content;
        public FileData(Session session) : base(session) { }
        [Key(true)] public Guid Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
        [Size(260)]
        public string FileName { get { return fileName; } set { SetPropertyValue("FileName", ref fileName, value); } }
        public int Size { get { return size; } set { SetPropertyValue("Size", ref size, value); } }
        [Size(SizeAttribute.Unlimited)]
        public byte[] Content
        {
            get { return content; }
            set { SetPropertyValue("Content", ref content, value); Size = value == null ? 0 : value.Length; }
        }
        public void LoadFromStream(string fileName, Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            FileName = fileName;
            Content = ms.ToArray();
        }
        public void SaveToStream(Stream stream) { if (content != null) stream.Write(content, 0, content.Length); }
        public void Clear() { Content = null; FileName = ""; }
        public override string ToString() { return FileName; }
    }

    // Report layouts kept in the database; the reports area turns Content into a real report.
    [DefaultProperty("ReportName")]
    public class ReportData : XPObject, DevExpress.ExpressApp.Reports.IReportData
    {
        string reportName; byte[] content; string dataTypeName;
        public ReportData(Session session) : base(session) { }
        public ReportData(Session session, Type dataType) : base(session) { DataType = dataType; }
        public string ReportName { get { return reportName; } set { SetPropertyValue("ReportName", ref reportName, value); } }
        [Size(SizeAttribute.Unlimited)]
        public byte[] Content { get { return content; } set { SetPropertyValue("Content", ref content, value); } }
        [Size(512)]
        public string DataTypeName { get { return dataTypeName; } set { SetPropertyValue("DataTypeName", ref dataTypeName, value); } }
        [NonPersistent, Browsable(false)]
        public Type DataType
        {
            get { return DevExpress.ExpressApp.DC.ReflectionUtils.FindType(dataTypeName); }
            set { DataTypeName = value == null ? null : value.FullName; }
        }
        public virtual DevExpress.ExpressApp.Reports.XafReport LoadReport(XPObjectSpace objectSpace)
        {
            return DevExpress.ExpressApp.Reports.XafReport.Load(this, objectSpace);
        }
        public override string ToString() { return ReportName; }
    }

    [DefaultProperty("Subject")]
    public class Event : XPCustomObject, IRecurrentEvent
    {
        Guid oid; string subject, description, location, resourceId, recurrenceInfoXml;
        DateTime startOn, endOn; bool allDay; int label, status, type;
        Event recurrencePattern;
        public Event(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            StartOn = DateTime.Now;
            EndOn = StartOn.AddHours(1);
        }
        [Key(true)] public Guid Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
        [Browsable(false)] public object AppointmentId { get { return Oid; } }
        [Size(250)] public string Subject { get { return subject; } set { SetPropertyValue("Subject", ref subject, value); } }
        [Size(SizeAttribute.Unlimited)] public string Description { get { return description; } set { SetPropertyValue("Description", ref description, value); } }
        public DateTime StartOn { get { return startOn; } set { SetPropertyValue("StartOn", ref startOn, value); } }
        public DateTime EndOn { get { return endOn; } set { SetPropertyValue("EndOn", ref endOn, value); } }
        public bool AllDay { get { return allDay; } set { SetPropertyValue("AllDay", ref allDay, value); } }
        public string Location { get { return location; } set { SetPropertyValue("Location", ref location, value); } }
        public int Label { get { return label; } set { SetPropertyValue("Label", ref label, value); } }
        public int Status { get { return status; } set { SetPropertyValue("Status", ref status, value); } }
        [Browsable(false)] public int Type { get { return type; } set { SetPropertyValue("Type", ref type, value); } }
        [Size(SizeAttribute.Unlimited), Browsable(false)] public string ResourceId { get { return resourceId; } set { SetPropertyValue("ResourceId", ref resourceId, value); } }
        [Size(SizeAttribute.Unlimited), Browsable(false)] public string RecurrenceInfoXml { get { return recurrenceInfoXml; } set { SetPropertyValue("RecurrenceInfoXml", ref recurrenceInfoXml, value); } }
        [Browsable(false)] public Event RecurrencePattern { get { return recurrencePattern; } set { SetPropertyValue("RecurrencePattern", ref recurrencePattern, value); } }
        IRecurrentEvent IRecurrentEvent.RecurrencePattern { get { return RecurrencePattern; } set { RecurrencePattern = (Event)value; } }
    }
}
