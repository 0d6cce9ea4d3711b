/*
 * Declares generic data access for one entity type. It can get all entities, one by id, or those
 * matching an expression, and it can add, update or delete single items or batches. It also has
 * events for added and deleted entities. The write methods return bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using SQLiteNetExtensions.Extensions;
using TrackerApp.Data;
using TrackerApp.Models;

namespace TrackerApp.Data
{
    public interface IRepository<TEntity> where TEntity : class
    {
        event EventHandler<EntityChangedEventArgs<TEntity>> EntityAdded;

        event EventHandler<EntityChangedEventArgs<TEntity>> EntityDeleted;

        List<TEntity> GetAll();

        TEntity GetById(int id);

        IQueryable<TEntity> GetByFilter(Expression<Func<TEntity, bool>> filter);

        bool Add(TEntity entity);

        bool Add(IEnumerable<TEntity> items);

        bool SaveChanges(TEntity entity);

        bool Delete(TEntity entity);

        bool Delete(IEnumerable<TEntity> entities);
    }
}
