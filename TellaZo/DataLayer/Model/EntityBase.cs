using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Base of the Iris model classes: a change flag and the detail lists an aggregate carries
    /// (CollEvent: its entries and inspections), so that repositories can walk them.
    /// </summary>
    public abstract class EntityBase
    {
        [NotMapped]
        public virtual bool IsChanged { get; protected set; }

        /// <summary>
        /// Number of detail lists; Details(i) for i below it returns each of them.
        /// </summary>
        [NotMapped]
        public virtual int DetailCount { get => 0; }

        public virtual IReadOnlyList<EntityBase> Details(int i)
        {
            return null;
        }

        public virtual void AcceptChanges()
        {
            IsChanged = false;
        }
    }

    /// <summary>
    /// Entity whose setters go through SetProperty: they raise PropertyChanged and mark the entity
    /// changed, unless a SuspendChangeTracking scope is open (rows being loaded).
    /// </summary>
    public abstract class NotifiedEntityBase : EntityBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false, and does nothing, when the value is equal to the field. With
        /// markChanged false only PropertyChanged is raised.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, bool markChanged = true, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            if (markChanged)
            {
                EntityChanged();
            }

            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void EntityChanged()
        {
            if (!SuspendChangeTracking.IsActive)
            {
                IsChanged = true;
            }
        }
    }
}
