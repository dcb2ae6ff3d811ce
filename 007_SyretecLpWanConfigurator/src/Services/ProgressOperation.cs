/*
 * Tracks a named operation through a status that starts Planned and changes through Exec, Complete
 * or Fail; none of them checks the current status, so any order of calls is accepted.
 */
namespace Syretec.LpWan.Configurator.Services
{
    public class ProgressOperation
    {
        public ProgressOperation(string operation)
        {
            Operation = operation;
            Status = ProgressOperationStatuses.Planned;
        }
        public string Operation { get; set; }
        /// <summary>
        /// The public setter lets callers assign any status directly, as well as through the three
        /// methods.
        /// </summary>
        public ProgressOperationStatuses Status { get; set; }


        public void Complete()
        {
            Status = ProgressOperationStatuses.Completed;
        }

        public void Exec()
        {
            Status = ProgressOperationStatuses.Executing;
        }
        public void Fail()
        {
            Status = ProgressOperationStatuses.Failed;
        }
    }
}
