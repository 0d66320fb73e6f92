// Stand-in for SQLiteNetExtensions (namespace SQLiteNetExtensions.Attributes): the relationship
// attributes MisaNor puts on its models. Read by SQLiteNetExtensionsAsync.Extensions.ReadWriteExtensions.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Which operations follow a relationship when called with recursive = true.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>
    /// Marks a property as a foreign key to the primary key of <see cref="ForeignType"/>. The column is indexed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; set; }
    }

    /// <summary>
    /// Base of the relationship attributes. Derives from <see cref="IgnoreAttribute"/>, so sqlite-net does not map the property as a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey, string inverseForeignKey, string inverseProperty)
        {
            ForeignKey = foreignKey;
            InverseForeignKey = inverseForeignKey;
            InverseProperty = inverseProperty;
        }

        /// <summary>
        /// Name of the foreign key property on the declaring type, or null to find it by <see cref="ForeignKeyAttribute.ForeignType"/>.
        /// </summary>
        public string ForeignKey { get; }

        /// <summary>
        /// Name of the foreign key property on the other (or intermediate) type that points back to the declaring type.
        /// </summary>
        public string InverseForeignKey { get; }

        /// <summary>
        /// Name of the property on the other type that holds the declaring object.
        /// </summary>
        public string InverseProperty { get; }

        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// The property holds the one object the foreign key of the declaring type points to.
    /// </summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null, string inverseProperty = null)
            : base(foreignKey, null, inverseProperty)
        {
        }
    }

    /// <summary>
    /// The property holds the objects whose foreign key points to the declaring object.
    /// </summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null, string inverseProperty = null)
            : base(null, inverseForeignKey, inverseProperty)
        {
        }
    }

    /// <summary>
    /// The property holds one object; the foreign key is on the declaring type or, failing that, on the other type.
    /// </summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null, string inverseProperty = null)
            : base(foreignKey, null, inverseProperty)
        {
        }
    }

    /// <summary>
    /// The property holds the objects linked to the declaring object through rows of <see cref="IntermediateType"/>.
    /// </summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType, string inverseForeignKey = null, string inverseProperty = null)
            : base(null, inverseForeignKey, inverseProperty)
        {
            IntermediateType = intermediateType;
        }

        public Type IntermediateType { get; }
    }
}
