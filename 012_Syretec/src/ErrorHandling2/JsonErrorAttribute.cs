/*
 * An MVC exception filter, usable on controllers or actions, that turns an unhandled exception
 * into a JSON error response. A ModelStateException gives 400 with its per-field errors. Any other
 * exception gives its single message, with the status chosen by exception type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using App.Errors;
using Syretec.PaD.Exceptions;
using ModelStateExtensions;
using ModelValidation;


namespace ErrorHandling2
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    internal class JsonErrorAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            var exModelState = context.Exception as ModelStateException;
            // The status stays at 500 unless the exception is a ServiceException or an
            // AppException.
            var status = HttpStatusCode.InternalServerError;
            var exception = context.Exception;

            // Model-state failures return 400 with the per-field errors from ToErrorDictionary instead of
            // the single-message dictionary below.
            if (exModelState != null)
            {
                context.HttpContext.Response.ContentType = "application/json";
                context.HttpContext.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                context.Result = new JsonResult(
                    ModelStateErrorExtensions.ToErrorDictionary(exModelState.GetModelState()));
                return;
            }

            // ServiceException is checked before AppException, so an exception matching both maps
            // to 404, not 400.
            if(exception is ServiceException)
            {
                status = HttpStatusCode.NotFound;
            }
            else if(exception is AppException)
            {
                status = HttpStatusCode.BadRequest;
            }

            context.HttpContext.Response.ContentType = "application/json";
            context.HttpContext.Response.StatusCode = (int)status;
            // The message goes under an empty key instead of a field name.
            context.Result = new JsonResult(
                new Dictionary<string, string[]> { [string.Empty] = new[] { context.Exception.Message } });
        }
    }
}
