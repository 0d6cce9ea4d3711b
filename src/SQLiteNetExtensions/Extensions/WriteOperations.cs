using System.Collections;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// Writes objects with their children (see ReadOperations for the relationships), each call
    /// in one transaction.
    /// </summary>
    public static class WriteOperations
    {
        /// <summary>
        /// Inserts the element, then the children in its CascadeInsert lists (and theirs) with
        /// the foreign key set; children in other lists only get the foreign key, by an update.
        /// </summary>
        public static void InsertWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() => conn.InsertCascading(element));
        }

        public static void InsertAllWithChildren(this SQLiteConnection conn, IEnumerable elements)
        {
            conn.RunInTransaction(() =>
            {
                foreach (var element in elements)
                {
                    conn.InsertCascading(element);
                }
            });
        }

        /// <summary>
        /// Updates the element and the children in its lists, which get its key as foreign key.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() =>
            {
                conn.Update(element);
                conn.WriteChildren(element, false);
            });
        }

        /// <summary>
        /// Deletes the stored children of the element's CascadeDelete lists (and theirs), found by
        /// foreign key, then the element.
        /// </summary>
        public static void DeleteWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() => conn.DeleteCascading(element));
        }

        public static void DeleteAllWithChildren(this SQLiteConnection conn, IEnumerable elements)
        {
            conn.RunInTransaction(() =>
            {
                foreach (var element in elements)
                {
                    conn.DeleteCascading(element);
                }
            });
        }

        static void InsertCascading(this SQLiteConnection conn, object element)
        {
            conn.Insert(element);
            conn.WriteChildren(element, true);
        }

        static void WriteChildren(this SQLiteConnection conn, object element, bool insert)
        {
            var pk = conn.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var relationship in ReadOperations.GetRelationships(element.GetType()))
            {
                foreach (var child in (IEnumerable)relationship.List.GetValue(element) ?? new object[0])
                {
                    relationship.ForeignKey.SetValue(child, pk);
                    if (insert && relationship.Cascade.HasFlag(CascadeOperation.CascadeInsert))
                        conn.InsertCascading(child);
                    else
                        conn.Update(child);
                }
            }
        }

        static void DeleteCascading(this SQLiteConnection conn, object element)
        {
            foreach (var relationship in ReadOperations.GetRelationships(element.GetType(), CascadeOperation.CascadeDelete))
            {
                foreach (var child in conn.QueryChildren(relationship, element))
                {
                    conn.DeleteCascading(child);
                }
            }
            conn.Delete(element);
        }
    }
}
