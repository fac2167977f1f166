/*
 * Serves as the common MvvmCross view-model base. It resolves services from the Mvx IoC container
 * and raises PropertyChanged for an expression-named property only when the value actually
 * changes.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Client.Wpf.ViewModel
{
    public abstract class BaseViewModel : MvxViewModel
    {
        public TService GetService<TService>() where TService : class
        {
            return Mvx.Resolve<TService>();
        }

        protected void SetProperty<T>(
            ref T backingStore, T value,
            Expression<Func<T>> property)
        {
            // Equal values, including two nulls, leave the field alone and raise no notification;
            // otherwise the field is set first and the change is raised afterwards.
            if (Equals(backingStore, value)) return;
            backingStore = value;
            RaisePropertyChanged(property);
        }

    }

}
