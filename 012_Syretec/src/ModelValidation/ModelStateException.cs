/*
 * An exception that carries a ModelStateDictionary of validation failures, so whoever catches it
 * can read them back through GetModelState.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace ModelValidation
{
    internal class ModelStateException : Exception
    {
        private readonly ModelStateDictionary modelState;

        internal ModelStateDictionary GetModelState() { return modelState; }

        internal ModelStateException(ModelStateDictionary modelState)
        {
            this.modelState = modelState;
        }
    }
}
