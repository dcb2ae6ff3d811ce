/*
 * Turns exceptions thrown from MVC controllers or actions into JSON error responses. A
 * ValidationException returns 400 with its error collection. NotFoundException and
 * BusinessLogicException return 400, and any other exception returns 500; each of these bodies
 * maps an empty key to the message of the exception that LastInner returns.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Net;
using System.Collections.Generic;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Utils;

namespace Syretec.LpWan.Configurator.WebApp.Filters
{
    [AttributeUsage(validOn: AttributeTargets.Class | AttributeTargets.Method)]
    internal class CustomExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            if (context.Exception is ValidationException validationEx)
            {
                context.HttpContext.Response.ContentType = "application/json";
                context.HttpContext.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                // This body is the validation result's Errors collection, not an exception
                // message.
                context.Result = new JsonResult(validationEx.ValidationResult.Errors);
            }
            else
            {
                // Example: a BusinessLogicException gives status 400 and a body like {"":
                // ["message"]}, while an unrecognized exception type keeps 500.
                var status = HttpStatusCode.InternalServerError;
                if (context.Exception is NotFoundException)
                {
                    status = HttpStatusCode.BadRequest;
                }
                else if (context.Exception is BusinessLogicException)
                {
                    status = HttpStatusCode.BadRequest;
                }

                context.HttpContext.Response.ContentType = "application/json";
                context.HttpContext.Response.StatusCode = (int)status;
                context.Result = new JsonResult(new Dictionary<string, string[]> {
                  { string.Empty, new[] { context.Exception.LastInner().Message } }
                });
            }
        }
    }
}
