/*
 * Adapts two parameterless delegates to WPF's ICommand. Execute and CanExecute call them and
 * ignore any parameter, and the Default methods pass null. CanExecuteChanged fires only when
 * RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;
namespace Commanding {
    public class RelayCommand : ICommand {
        private readonly Action<object> executeMethod;
        private readonly Func<object, bool> canExecuteMethod;
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Both delegates are required, and a null one throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        public RelayCommand(Action executeMethod, Func<bool> canExecuteMethod) {
            if (executeMethod==null) throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(10264));
            if (canExecuteMethod==null) throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(10294));
            this.executeMethod = o => executeMethod();
            this.canExecuteMethod = o => canExecuteMethod();
        }
        public void ExecuteDefault() {
            Execute(null);
        }
        public bool CanExecuteDefault() {
            bool e=CanExecute(null);
            return e;
        }
        public bool CanExecute(object parameter) {
            bool o=canExecuteMethod(parameter);
            return o;
        }
        public void Execute(object parameter) {
            executeMethod(parameter);
        }
        public void RaiseCanExecuteChanged() {
            // Copies the handler list to a local so the null check and the invocation see the same
            // delegate.
            EventHandler handler=CanExecuteChanged;
            if (handler!=null)
                handler(this,new EventArgs());
        }
    }
}
