using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using SQLiteNetExtensions.Extensions;
using TrackerApp.Models;

namespace TrackerApp.Data
{
    /// <summary>
    /// Stores entities with their children in the TrackerDatabase. Calls come from several
    /// threads, so each one holds the lock on the shared connection; the events are raised after
    /// the lock is released.
    /// </summary>
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class, new()
    {
        public event EventHandler<EntityChangedEventArgs<TEntity>> EntityAdded;

        public event EventHandler<EntityChangedEventArgs<TEntity>> EntityDeleted;

        readonly SQLiteConnection connection;

        public Repository(TrackerDatabase database)
        {
            this.connection = database.Connection;
        }

        public List<TEntity> GetAll()
        {
            lock (this.connection)
            {
                return this.connection.GetAllWithChildren<TEntity>();
            }
        }

        /// <summary>
        /// Throws when no entity has the id.
        /// </summary>
        public TEntity GetById(int id)
        {
            lock (this.connection)
            {
                return this.connection.GetWithChildren<TEntity>(id);
            }
        }

        /// <summary>
        /// The filter runs in SQL; the matching entities are read with their children.
        /// </summary>
        public IQueryable<TEntity> GetByFilter(Expression<Func<TEntity, bool>> filter)
        {
            lock (this.connection)
            {
                return this.connection.GetAllWithChildren(filter).AsQueryable();
            }
        }

        public bool Add(TEntity entity)
        {
            return this.Write(() => this.connection.InsertWithChildren(entity), new[] { entity }, this.EntityAdded);
        }

        public bool Add(IEnumerable<TEntity> items)
        {
            var list = items.ToList();
            return this.Write(() => this.connection.InsertAllWithChildren(list), list, this.EntityAdded);
        }

        public bool SaveChanges(TEntity entity)
        {
            return this.Write(() => this.connection.UpdateWithChildren(entity), new TEntity[0], null);
        }

        public bool Delete(TEntity entity)
        {
            return this.Write(() => this.connection.DeleteWithChildren(entity), new[] { entity }, this.EntityDeleted);
        }

        public bool Delete(IEnumerable<TEntity> entities)
        {
            var list = entities.ToList();
            return this.Write(() => this.connection.DeleteAllWithChildren(list), list, this.EntityDeleted);
        }

        /// <summary>
        /// Runs the write under the lock; on success raises the event once per entity.
        /// </summary>
        bool Write(Action write, IEnumerable<TEntity> changed, EventHandler<EntityChangedEventArgs<TEntity>> changedEvent)
        {
            try
            {
                lock (this.connection)
                {
                    write();
                }
            }
            catch
            {
                return false;
            }

            foreach (var entity in changed)
            {
                changedEvent?.Invoke(this, new EntityChangedEventArgs<TEntity>(entity));
            }
            return true;
        }
    }
}
