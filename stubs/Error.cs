// Stand-in for Velretra.Error: keeps one current error and raises the same events; the displayer
// shows a plain WinForms message box.
using System;
using System.Windows.Forms;

namespace Velretra.Error
{
    public class NewErrorEventArgs : EventArgs
    {
        public NewErrorEventArgs(Exception exception, string message)
        {
            Exception = exception;
            Message = message;
        }

        public Exception Exception { get; }

        public string Message { get; }
    }

    public interface IErrorService
    {
        event EventHandler<NewErrorEventArgs> OnNewError;
        event EventHandler OnErrorResolved;
        void ReportError(Exception exception, string message);
        void ResolveCurrentError();
    }

    public class ErrorService : IErrorService
    {
        private NewErrorEventArgs _currentError;

        public event EventHandler<NewErrorEventArgs> OnNewError;

        public event EventHandler OnErrorResolved;

        public void ReportError(Exception exception, string message)
        {
            _currentError = new NewErrorEventArgs(exception, message);
            OnNewError?.Invoke(this, _currentError);
        }

        public void ResolveCurrentError()
        {
            if (_currentError == null)
            {
                return;
            }
            _currentError = null;
            OnErrorResolved?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Velretra.Error.UI
{
    public class ErrorDisplayer
    {
        public void DisplayError(Exception exception, string message)
        {
            var text = message == null ? exception.Message : message + Environment.NewLine + Environment.NewLine + exception.Message;
            MessageBox.Show(text, "Velretra", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
