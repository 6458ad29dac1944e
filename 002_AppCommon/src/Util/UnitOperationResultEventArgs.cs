namespace AppCommon.Util
{
    using Extio3.Types;
    using System;

    /// <summary>
    /// Holds either a result or an exception; the other stays null.
    /// </summary>
    public class UnitOperationResultEventArgs
    {
        #region Constructors
        public UnitOperationResultEventArgs(Result result)
        {
            this.SV2Result = result;
        }

        public UnitOperationResultEventArgs(Exception ex)
        {
            this.Exception = ex;
        }
        #endregion

        #region Properties
        public Result SV2Result { get; }
        public Exception Exception { get; }
        #endregion
    }
}
