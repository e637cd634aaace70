// Stand-in for DevExpress (DevExpress.Mvvm): the view-model attributes, the notification service contract and
// a view-model source that creates the view model itself.
using System;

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
