namespace Syretec.LpWan.Configurator.Validation
{
    /// <summary>
    /// Validation outcome together with whatever payload the operation produced.
    /// </summary>
    public interface IOperationResult<TPayload>
    {
        IValidationResult ValidationResult { get; }
        TPayload Payload { get; }
    }
}
