using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// Reads objects with their children. A relationship is a List property marked [OneToMany]
    /// whose element type has a property marked [ForeignKey] with the declaring type; the
    /// WithChildren operations go into it only when its CascadeOperations has the operation's flag.
    /// </summary>
    public static class ReadOperations
    {
        /// <summary>
        /// Throws, as Get does, when no row has the key.
        /// </summary>
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk) where T : new()
        {
            var element = conn.Get<T>(pk);
            conn.GetChildren(element);
            return element;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null) where T : new()
        {
            var elements = filter == null ? conn.Table<T>().ToList() : conn.Table<T>().Where(filter).ToList();
            foreach (var element in elements)
            {
                conn.GetChildren(element);
            }
            return elements;
        }

        /// <summary>
        /// Replaces each CascadeRead list of the element with its children from the database, in
        /// primary key order, and reads their own children the same way.
        /// </summary>
        public static void GetChildren(this SQLiteConnection conn, object element)
        {
            foreach (var relationship in GetRelationships(element.GetType(), CascadeOperation.CascadeRead))
            {
                var children = (IList)Activator.CreateInstance(relationship.List.PropertyType);
                foreach (var child in conn.QueryChildren(relationship, element))
                {
                    conn.GetChildren(child);
                    children.Add(child);
                }
                relationship.List.SetValue(element, children);
            }
        }

        /// <summary>
        /// The rows whose foreign key is the parent's primary key, by parameter.
        /// </summary>
        internal static List<object> QueryChildren(this SQLiteConnection conn, Relationship relationship, object parent)
        {
            var mapping = conn.GetMapping(relationship.ChildType);
            var column = mapping.FindColumnWithPropertyName(relationship.ForeignKey.Name).Name;
            return conn.Query(mapping, $"select * from \"{mapping.TableName}\" where \"{column}\" = ? order by \"{mapping.PK.Name}\"",
                conn.GetMapping(parent.GetType()).PK.GetValue(parent));
        }

        /// <summary>
        /// The one-to-many relationships of the type; with a flag, only those that cascade it.
        /// </summary>
        internal static IEnumerable<Relationship> GetRelationships(Type type, CascadeOperation cascade = CascadeOperation.None)
        {
            foreach (var list in type.GetRuntimeProperties())
            {
                var attribute = list.GetCustomAttribute<OneToManyAttribute>(true);
                if (attribute == null || !attribute.CascadeOperations.HasFlag(cascade))
                    continue;

                var childType = list.PropertyType.GetGenericArguments()[0];
                var foreignKey = childType.GetRuntimeProperties()
                    .Single(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(type) == true);
                yield return new Relationship { List = list, ChildType = childType, ForeignKey = foreignKey, Cascade = attribute.CascadeOperations };
            }
        }
    }

    /// <summary>
    /// A parent's list property, the children's type, their foreign key property and the
    /// list's cascade flags.
    /// </summary>
    internal class Relationship
    {
        public PropertyInfo List { get; set; }

        public Type ChildType { get; set; }

        public PropertyInfo ForeignKey { get; set; }

        public CascadeOperation Cascade { get; set; }
    }
}
