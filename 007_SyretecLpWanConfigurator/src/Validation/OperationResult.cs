/*
 * Pairs a payload with a validation result. Implicit conversions let a method return either a bare
 * payload or a ValidationResult and have it wrapped. Converting to bool gives true when there are
 * no validation errors.
 */
namespace Syretec.LpWan.Configurator.Validation
{
    public class OperationResult<TPayload>: IOperationResult<TPayload>
    {
        public OperationResult(TPayload payload, IValidationResult validationResult)
        {
            ValidationResult = validationResult;
            Payload = payload;
        }

        /// <summary>
        /// Attaches an empty ValidationResult, so a wrapped payload converts to true.
        /// </summary>
        public OperationResult(TPayload payload) : this(payload, new ValidationResult())
        {
            
        }
        /// <summary>
        /// The payload is left at default, which is null for reference types.
        /// </summary>
        public OperationResult(IValidationResult validationResult): this(default(TPayload), validationResult)
        {
            
        }

        public static implicit operator OperationResult<TPayload>(TPayload payload) =>
            new OperationResult<TPayload>(payload);

        public static implicit operator OperationResult<TPayload>(ValidationResult validationResult) =>
            new OperationResult<TPayload>(validationResult);

        /// <summary>
        /// Throws NullReferenceException if the result or its ValidationResult is null.
        /// </summary>
        public static implicit operator bool(OperationResult<TPayload> result) => 
            !result.ValidationResult.HasErrors();

        public IValidationResult ValidationResult { get; private set;}
        public TPayload Payload { get; private set;}
    }
}
