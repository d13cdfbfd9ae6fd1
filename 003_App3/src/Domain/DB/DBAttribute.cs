using System;

namespace App3.Domain.DB
{
    /// <summary>
    /// Marks a model property as a table column. ColumnName "" means the property's own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DBAttribute : Attribute
    {
        public string ColumnName { get; set; } = "";

        /// <summary>
        /// Name of an ICollection property; the value is an index into it, kept in range on write.
        /// </summary>
        public string IDOfListProperty { get; set; }

        /// <summary>
        /// Written on insert and update, and read.
        /// </summary>
        public bool IsADBRecord { get; set; }

        /// <summary>
        /// Only read.
        /// </summary>
        public bool IsADBRecordForRead { get; set; }

        public bool NotRead { get; set; }

        public bool NotUpdate { get; set; }
    }
}
