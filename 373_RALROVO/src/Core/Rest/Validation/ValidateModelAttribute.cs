/*
 * An action filter that rejects invalid input before the action runs. It uses model-state errors
 * first; if there are none, it checks the action argument named "request" with
 * GlobalRequestValidation. When problems are found, it sets an ERR_INVALID_INPUT response as the
 * result, so the action is skipped, and logs a warning naming the action.
 */
using RALROVO.Core.Rest.RemoteData;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Validation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Rest.Validation {
    public class ValidateModelAttribute : ActionFilterAttribute {
        public override void OnActionExecuting(ActionExecutingContext context) {
            RalrovoValidationProblems validationProblems = null;

            if (!context.ModelState.IsValid) {
                // Each error becomes "key: message", for example "Name: Required". If the error
                // message is empty, the exception's message is used instead.
                List<string> invalidFields = context.ModelState.Keys
                  .SelectMany(key => context.ModelState[key].Errors.Select(x => string.Format("{0}: {1}", key, (!string.IsNullOrEmpty(x.ErrorMessage) ? x.ErrorMessage : x.Exception?.Message))))
                  .ToList();
                validationProblems = new RalrovoValidationProblems(null, invalidFields);
            }
            else {
                object rawRequest;
                // Only an argument named exactly "request" is checked. An action without one
                // passes once model state is valid, and so does a null result from Validate.
                if (context.ActionArguments.TryGetValue("request", out rawRequest)) {
                    validationProblems = GlobalRequestValidation.Validate(rawRequest);
                }
            }

            if (validationProblems != null) {
                var desc = new Result(GlobalResultCode.ERR_INVALID_INPUT, "Invalid input.");
                if (validationProblems.Errors?.Count > 0) {
                    // Details are joined with spaces after the base text, for example "Invalid
                    // input. Name: Required Age: too low".
                    desc.Desc = $"{desc.Desc} {string.Join(" ", validationProblems.Errors)}";
                }

                if (validationProblems.Problems?.Count > 0) {
                    desc.Desc = $"{desc.Desc} {string.Join(" ", validationProblems.Problems.Select(o => o.ToResponseMessage()))}";
                }

                // Setting Result skips the action. ObjectResult gets no explicit status here.
                context.Result = new ObjectResult(new GlobalResponse<EmptyData>(desc, null));
                // Logging is skipped when no ILoggerFactory is registered; the error response is
                // still returned.
                var loggerFactory = context.HttpContext.RequestServices.GetService(typeof(ILoggerFactory)) as ILoggerFactory;
                if (loggerFactory != null) {
                    var _logger = loggerFactory?.CreateLogger<ValidateModelAttribute>();
                    var descriptor = context.ActionDescriptor as ControllerActionDescriptor;
                    string currentAction;
                    if (descriptor != null) {
                        currentAction = descriptor.ActionName;
                    }
                    else {
                        // The RouteValues indexer throws if a key is missing, which the catch
                        // turns into "unknown action".
                        try {
                            var currentController = context.ActionDescriptor.RouteValues["controller"];
                            currentAction = context.ActionDescriptor.RouteValues["action"];
                            currentAction = string.Format("route: {0}/{1}", currentController, currentAction);
                        }
                        catch {
                            currentAction = "unknown action";
                        }
                    }

                    _logger?.LogWarning("REQ[{0}]: {1}", currentAction, desc.Desc);
                }
            }
        }
    }
}
