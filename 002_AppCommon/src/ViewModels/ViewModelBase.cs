/*
 * Adds a reference-counted internal-update mode to observable view models. InitiateInternalUpdate
 * returns a disposable that raises the count on creation and lowers it on disposal.
 * IsInternalUpdateInProgress is true while any such token is outstanding, and derived classes
 * check it to suppress events during their own assignments.
 */
using System;

namespace AppCommon.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Nested scopes stack: two open tokens give 2, and disposing the inner one leaves 1, so
        /// the mode stays on until the outer one is disposed.
        /// </summary>
        private int internalUpdateRefCount;

        #region Properties

        public bool IsInternalUpdateInProgress
        {
            get
            {
                return internalUpdateRefCount > 0;
            }
        }

        #endregion

        #region Method

        public IDisposable InitiateInternalUpdate()
        {
            return new InternalUpdateRefCounter(this);
        }

        #endregion

        /// <summary>
        /// Provide a way to check if ViewModel changes should be treated as ViewModel internal changes or not. This is usually used in
        /// method SignalPropertyChanged(...) of derived classes.
        /// </summary>
        protected class InternalUpdateRefCounter : IDisposable
        {
            #region Fields

            private readonly ViewModelBase viewModel;
            private bool isDisposed;

            #endregion

            #region Constructor(s)

            public InternalUpdateRefCounter(ViewModelBase viewmodelBase)
            {
                viewModel = viewmodelBase;
                viewModel.internalUpdateRefCount++;
            }
            #endregion

            #region Method

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // isDisposed makes a second Dispose a no-op, so one token can never lower the
                // count twice.
                if (!isDisposed)
                {
                    if (disposing)
                    {
                        viewModel.internalUpdateRefCount--;
                    }
                    isDisposed = true;
                }
            }

            #endregion
        }
    }
}
