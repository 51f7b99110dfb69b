// Stand-in for SQLiteNetExtensions (no registry here serves it): the relationship attribute the models carry.
// As in the real library it derives from SQLite.IgnoreAttribute, so sqlite-net leaves those list columns out.
using System;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : SQLite.IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }
}
