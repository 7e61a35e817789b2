using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace TelveNo
{
    /// <summary>
    /// Base class for WPF ViewModel functionality
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber that unsubscribes between
            // the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion // INotifyPropertyChanged Members

        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <typeparam name="TValue">the data type of the property</typeparam>
        /// <param name="propertySelector">a lambda expression pointing to the property whose value changed</param>
        /// <remarks>
        /// usage:
        /// FirePropertyChanged(()=>this.PropertyName);
        /// </remarks>
        public void FirePropertyChanged<TValue>(Expression<Func<TValue>> propertySelector)
        {
            // Unlike OnPropertyChanged, this reads the event field twice, so it does not have the
            // protection of a local copy.
            if (this.PropertyChanged != null)
            {
                var memberExpression = propertySelector.Body as MemberExpression;
                if (memberExpression != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                }
            }
        }
    }
}
