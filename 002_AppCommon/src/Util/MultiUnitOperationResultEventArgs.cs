/*
 * Reports the outcome of an operation over several units in one of four shapes: a map from each
 * task to its info, an exception, a unit result, or a whole-operation result from the older units.
 * Each constructor fills its own properties and leaves the others at their defaults.
 */
using AppCommon.ViewModels;
using Extio3.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppCommon.Util
{
    public class MultiUnitOperationResultEventArgs
    {
        #region Constructors
        public MultiUnitOperationResultEventArgs(Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasks)
        {
            this.CompletionInfoByTasks = tasks;
        }

        /// <summary>
        /// Besides storing the exception, this sets SV2Result to a rejection, so a handler that
        /// only inspects SV2Result still sees a rejected result.
        /// </summary>
        public MultiUnitOperationResultEventArgs(Exception ex)
        {
            this.Exception = ex;
            this.SV2Result = new Result(ResultValue.Rejected_UserNotAllowed);
        }

        public MultiUnitOperationResultEventArgs(Result result)
        {
            this.SV2Result = result;
        }

        /// <summary>
        /// The operation on the older encoder/decoder units failed as a whole with this result.
        /// </summary>
        public MultiUnitOperationResultEventArgs(Maevex.Types.Result result)
        {
            this.MaevexResult = result;
        }
        #endregion

        #region Properties
        public Exception Exception { get; }
        public Result SV2Result { get; }
        public Maevex.Types.Result MaevexResult { get; }
        public Dictionary<Task<TaskCompletionInfo>, TaskInfo> CompletionInfoByTasks { get; }
        #endregion
    }
}
