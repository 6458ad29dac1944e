namespace AppCommon.Util
{
    using Extio3.Types;
    using System;

    /// <summary>
    /// Holds either a result (of a unit or, for the older encoder/decoder units, a result collection)
    /// or an exception; the others stay null.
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

        /// <summary>
        /// Results of an operation on one of the older encoder/decoder units.
        /// </summary>
        public UnitOperationResultEventArgs(Maevex.Types.ResultCollection results)
        {
            this.MaevexResults = results;
        }
        #endregion

        #region Properties
        public Result SV2Result { get; }
        public Exception Exception { get; }
        public Maevex.Types.ResultCollection MaevexResults { get; }
        #endregion
    }
}
