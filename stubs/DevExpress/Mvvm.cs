// Stand-in for DevExpress (DevExpress.Mvvm): the view-model attributes, the notification service contract,
// a view-model source that creates the view model itself, and behaviors attached to an object.
using System;
using System.Windows;

namespace DevExpress.Mvvm
{
    public interface INotificationService
    {
    }
}

namespace DevExpress.Mvvm.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class POCOViewModelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ServicePropertyAttribute : Attribute
    {
        public string Key { get; set; }
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        public static T Create<T>() where T : class, new()
        {
            return new T();
        }
    }
}

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>Behaviour added to an object: OnAttached runs when it is attached, OnDetaching when it is detached.</summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
