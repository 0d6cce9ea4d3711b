using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a List of children whose type has a [ForeignKey] to the declaring type. It derives
    /// from IgnoreAttribute, so the list is no column of the parent's table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
        /// <summary>
        /// Which of the WithChildren operations go on into the children.
        /// </summary>
        public CascadeOperation CascadeOperations { get; set; }
    }
}
