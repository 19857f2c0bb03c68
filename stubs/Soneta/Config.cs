// Stand-in for the host's API (Soneta.Config: the configuration tree), written for this add-on; not the product.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Config
{
    public enum CfgNodeType { Node, Leaf }

    public enum AttributeType { String, Int, Bool, Decimal, Double, Date, DateTime, Time, Guid, Binary }

    public class CfgManager(Session session)
    {
        public CfgNode Root => BusinessModule.GetInstance(session).CfgNodes.Root;
    }

    /// <summary>A node of the configuration tree; its children and attributes are rows of the database.</summary>
    [Table("CfgNodes")]
    public class CfgNode(string name, CfgNodeType type, CfgNode parent) : Row
    {
        public string Name { get; } = name;
        public CfgNodeType Type { get; } = type;
        public CfgNode Parent { get; } = parent;

        public CfgNode FindSubNode(string name, bool create) =>
            Query<CfgNode>(n => n.Parent == this && n.Name == name).FirstOrDefault() ?? (create ? AddNode(name, CfgNodeType.Node) : null);

        public CfgNode AddNode(string name, CfgNodeType type) => Session.AddRow(new CfgNode(name, type, this));

        public CfgAttribute FindAttribute(string name, bool create) =>
            Query<CfgAttribute>(a => a.Node == this && a.Name == name).FirstOrDefault() ?? (create ? AddAttribute(name, AttributeType.String, null) : null);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value) =>
            Session.AddRow(new CfgAttribute(this, name, type) { Value = value });
    }

    /// <summary>A named, typed value of a node. A row given as a value is kept as its Guid.</summary>
    [Table("CfgAttributes")]
    public class CfgAttribute(CfgNode node, string name, AttributeType type) : Row
    {
        private object value;

        public CfgNode Node { get; } = node;
        public string Name { get; } = name;
        public AttributeType Type { get; } = type;

        public object Value
        {
            get => value;
            set => this.value = value is Row row ? row.Guid : value;
        }

        private static AttributeType TypeToEnum(Type type) => type switch
        {
            _ when type == typeof(string) || type.IsEnum => AttributeType.String,
            _ when type == typeof(int) => AttributeType.Int,
            _ when type == typeof(bool) => AttributeType.Bool,
            _ when type == typeof(decimal) => AttributeType.Decimal,
            _ when type == typeof(double) => AttributeType.Double,
            _ when type == typeof(Date) => AttributeType.Date,
            _ when type == typeof(DateTime) => AttributeType.DateTime,
            _ when type == typeof(Time) => AttributeType.Time,
            _ when type == typeof(Guid) || typeof(Row).IsAssignableFrom(type) => AttributeType.Guid,
            _ when type == typeof(byte[]) => AttributeType.Binary,
            _ => throw new NotSupportedException($"Typ {type} nie może być zapisany w konfiguracji"),
        };
    }
}
