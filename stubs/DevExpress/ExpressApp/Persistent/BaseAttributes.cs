// Stand-in for DevExpress.Persistent.Base attributes and interfaces: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Persistent.Base
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class DefaultClassOptionsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class DataSourceCriteriaAttribute : Attribute
    {
        public DataSourceCriteriaAttribute(string dataSourceCriteria) { DataSourceCriteria = dataSourceCriteria; }
        public string DataSourceCriteria { get; private set; }
    }

    public enum DataSourcePropertyIsNullMode { SelectNothing, SelectAll, CustomCriteria }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DataSourcePropertyAttribute : Attribute
    {
        public DataSourcePropertyAttribute(string dataSourceProperty) : this(dataSourceProperty, DataSourcePropertyIsNullMode.SelectNothing, null) { }
        public DataSourcePropertyAttribute(string dataSourceProperty, DataSourcePropertyIsNullMode mode) : this(dataSourceProperty, mode, null) { }
        public DataSourcePropertyAttribute(string dataSourceProperty, DataSourcePropertyIsNullMode mode, string isNullCriteria)
        {
            DataSourceProperty = dataSourceProperty; DataSourcePropertyIsNullMode = mode; DataSourcePropertyIsNullCriteria = isNullCriteria;
        }
        public string DataSourceProperty { get; private set; }
        public DataSourcePropertyIsNullMode DataSourcePropertyIsNullMode { get; private set; }
        public string DataSourcePropertyIsNullCriteria { get; private set; }
    }

    public abstract class BoolValueAttribute : Attribute
    {
        protected BoolValueAttribute(bool value) { Value = value; }
        public bool Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ImmediatePostDataAttribute : BoolValueAttribute
    {
        public ImmediatePostDataAttribute() : base(true) { }
        public ImmediatePostDataAttribute(bool value) : base(value) { }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property)]
    public class VisibleInReportsAttribute : BoolValueAttribute
    {
        public VisibleInReportsAttribute() : base(true) { }
        public VisibleInReportsAttribute(bool value) : base(value) { }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class VisibleInDetailViewAttribute : BoolValueAttribute { public VisibleInDetailViewAttribute(bool value) : base(value) { } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class VisibleInListViewAttribute : BoolValueAttribute { public VisibleInListViewAttribute(bool value) : base(value) { } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class VisibleInLookupListViewAttribute : BoolValueAttribute { public VisibleInLookupListViewAttribute(bool value) : base(value) { } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class CreatableItemAttribute : BoolValueAttribute
    {
        public CreatableItemAttribute() : base(true) { }
        public CreatableItemAttribute(bool value) : base(value) { }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class EditorAliasAttribute : Attribute
    {
        public EditorAliasAttribute(string alias) { Alias = alias; }
        public string Alias { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property)]
    public class ImageNameAttribute : Attribute
    {
        public ImageNameAttribute(string imageName) { ImageName = imageName; }
        public string ImageName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class NavigationItemAttribute : Attribute
    {
        public NavigationItemAttribute() : this(true) { }
        public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; GroupName = "Default"; }
        public NavigationItemAttribute(string groupName) { IsNavigationItem = true; GroupName = groupName; }
        public bool IsNavigationItem { get; private set; }
        public string GroupName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class XafDisplayNameAttribute : DisplayNameAttribute
    {
        public XafDisplayNameAttribute(string displayName) : base(displayName) { }
    }

    // The resource lookup of the original is not needed: the key itself is the display text.
    [AttributeUsage(AttributeTargets.All)]
    public class DXDisplayNameAttribute : DisplayNameAttribute
    {
        public DXDisplayNameAttribute(Type resourceType, string resourceKey) : base(resourceKey) { ResourceType = resourceType; }
        public Type ResourceType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public class ObjectValidatorIgnoreIssueAttribute : Attribute
    {
        public ObjectValidatorIgnoreIssueAttribute(params Type[] issueTypes) { IssueTypes = issueTypes; }
        public Type[] IssueTypes { get; private set; }
    }
    public class ObjectValidatorCollectionReturnsNewValueOnEachAccess { }
    public class ObjectValidatorLargeNonDelayedMember { }

    public interface IXpoCloneable
    {
        DevExpress.Xpo.IXPSimpleObject CloneTo(Type targetType);
    }
}

namespace DevExpress.Persistent.Base.General
{
    public interface ITreeNode
    {
        string Name { get; }
        ITreeNode Parent { get; }
        IBindingList Children { get; }
    }
    public interface ITreeNodeImageProvider
    {
        Image GetImage(out string imageName);
    }
    public interface IEvent
    {
        object AppointmentId { get; }
        DateTime StartOn { get; set; }
        DateTime EndOn { get; set; }
        bool AllDay { get; set; }
        string Subject { get; set; }
        string Description { get; set; }
        string Location { get; set; }
        int Label { get; set; }
        int Status { get; set; }
        int Type { get; set; }
        string ResourceId { get; set; }
    }
    public interface IRecurrentEvent : IEvent
    {
        string RecurrenceInfoXml { get; set; }
        IRecurrentEvent RecurrencePattern { get; set; }
    }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}
