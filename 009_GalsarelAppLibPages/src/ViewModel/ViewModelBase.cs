/*
 * Supplies view models with change notification, lifecycle hooks and helpers. Public Call methods
 * let outside code trigger the protected virtual hooks that subclasses override. SetState applies
 * a caller's change and then runs OnStateChanged, and the property helpers raise PropertyChanged
 * only where a value really changes. View finds this view model's page through Navigator and
 * returns null while no navigator is set.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.ViewModel
{
    public class ViewModelBase : IViewModel, INotifyPropertyChanged
    {
        private string title;
        private bool isBusy;

        public INavigator Navigator { get; set; }
        protected bool IsOperationRunning { get; set; }
        public cPageMasterTypeContent View  
        { 
            get 
            {
                if(Navigator != null)
                {
                    return Navigator.View(this);
                }
                else
                {
                    return null;
                }
            }  
        }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Setting the same title again raises no event.
                if (title == value)
                {
                    return;
                }

                title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy == value)
                {
                    return;
                }

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Default delay in milliseconds used by the parameterless SetToFalseIsOperationRunning.
        /// </summary>
        protected int OperationDelay = 500;

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase()
        {
        }
        protected virtual void OnStateChanged()
        {
        }

        public void CallOnShowEvent()
        {
            OnShowEvent();
        }

        public void CallOnDissapearing()
        {
            OnDissapearing();
        }

        protected virtual void OnShowEvent()
        {
        }

        protected virtual void OnDissapearing()
        {
        }

        public bool CallOnBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Passes this view model cast to T into the action, then calls OnStateChanged so
        /// subclasses can react after the change.
        /// </summary>
        public void SetState<T>(Action<T> action) where T : class, IViewModel
        {
            action(this as T);
            OnStateChanged();
        }

        /// <summary>
        /// Compares with object.Equals, so two nulls count as equal. Returns true only when the
        /// value changed and PropertyChanged was raised with the caller's property name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call can't leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The body must be a member access; for example, () =&gt; Title gives the name "Title".
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;
            var name = memberExpression.Member.Name;

            OnPropertyChanged(name);
        }

        /// <summary>
        /// Prefixes the message source with the class name, so ("AboutViewModel", "OnSaveCommand",
        /// ...) logs under "AboutViewModel.OnSaveCommand", stamped with the current time.
        /// </summary>
        protected void TraceIt(string className, string Method, string Message, cLogger.enLoggingType LoggingType, Exception e = null)
        {
            cLogger.TraceIt(className + "." + Method, Message, LoggingType, Utils.GetCurrentTime(), e, false);
        }

        protected void SetToFalseIsOperationRunning() => SetToFalseIsOperationRunning(OperationDelay);

        protected void SetToFalseIsOperationRunning(int delayInMilliseconds)
        {
            // Returning false from the callback stops the timer, so the flag is cleared once, for
            // example 500 ms after the call when the default delay is used.
            Device.StartTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), () =>
            {
                IsOperationRunning = false;
                return false;
            });
        }
    }
}
