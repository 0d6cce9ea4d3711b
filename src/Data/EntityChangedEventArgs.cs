using System;

namespace TrackerApp.Data
{
    /// <summary>
    /// Carries the entity a repository has just added or deleted.
    /// </summary>
    public class EntityChangedEventArgs<T> : EventArgs
    {
        public EntityChangedEventArgs(T changedEntity)
        {
            this.ChangedEntity = changedEntity;
        }

        public T ChangedEntity { get; }
    }
}
