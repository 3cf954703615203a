using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Utils;
using RALROVO.Core2.Rest.Validation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Reflection;

namespace RALROVO.Service.Server.Rest.V3
{
    public static class GlobalRequestValidationV3
    {
        public static RalrovoValidationProblems Validate<T>(RequestV3<T> globalRequest, ValidationOptionsV3 options)
            where T : BaseRequestDataV3, new()
        {
            // Only a null Request is replaced, and only when the options allow a default.
            if(globalRequest.Request == null && options.CreateDefaultRequestIfNull)
            {
                globalRequest.Request = new T();
            }

            return GetValidatedDataErrors(globalRequest, options);
        }

        /// <summary>
        /// Non-generic path for objects known only at runtime; the Request property is located by
        /// reflection.
        /// </summary>
        public static RalrovoValidationProblems Validate(object globalRequest, ValidationOptionsV3 options)
        {
            // нет общего интерфейса для токенов и проверки общих данны.
            // получим свойство 'Request' и если он пустой - сгенерим по умолчанию.
            var ta = globalRequest.GetType();
            // Only closed RequestV3<> types are touched; anything else is passed to validation
            // unchanged.
            if (ta.IsGenericType && ta.GetGenericTypeDefinition() == typeof(RequestV3<>))
            {
                PropertyInfo p = ta.GetProperty("Request");
                if (p != (PropertyInfo)null)
                {
                    object val = p == (PropertyInfo)null ? null : p.GetValue(globalRequest);
                    if (val == null)
                    {
                        // If the property type cannot be constructed, Request stays null and
                        // validation still runs.
                        try
                        {
                            // создадим объект..
                            val = Activator.CreateInstance(p.PropertyType);
                            // и запишем в Request
                            p.SetValue(globalRequest, val);
                        }
                        catch { }
                    }
                }
            }




            return GetValidatedDataErrors(globalRequest, options);
        }

        private static RalrovoValidationProblems GetValidatedDataErrors(object obj, ValidationOptionsV3 options)
        {
            // Objects that are not IRalrovoValidatable produce null, which the filter treats as
            // valid.
            if (obj is IRalrovoValidatable)
            {
                return RalrovoValidationContext.ValidateWithOptions<IRalrovoValidatable>(options, null, (IRalrovoValidatable)obj, true, null, null);
            }

            return null;
        }
    }

    /// <summary>
    /// Rejects a request before the action runs when model binding or request validation reports
    /// problems.
    /// </summary>
    public class ValidateModelV3Attribute : ActionFilterAttribute
    {
        public bool ValidateCredentials
		{
			get { return m_Options.ValidateCredentials; }
			set { m_Options.ValidateCredentials = value; }
		}

        public bool IgnorePasswordCredentials
        {
            get { return m_Options.CredentialsOptions.DisallowPasswordMethod; }
            set { m_Options.CredentialsOptions.DisallowPasswordMethod = value; }
        }

        public bool IgnoreTokenCredentials
        {
            get { return m_Options.CredentialsOptions.DisallowTokenMethod; }
            set { m_Options.CredentialsOptions.DisallowTokenMethod = value; }
        }

        public bool CreateDefaultRequestIfNull
        {
            get { return m_Options.CreateDefaultRequestIfNull; }
            set { m_Options.CreateDefaultRequestIfNull = value; }
        }




        /// <summary>
        /// Read only when an attribute is constructed, so changes apply only to attributes created
        /// afterwards.
        /// </summary>
        public static bool Credentials_IgnorePasswordMethodIfTokenExists = false;




        /// <summary>
        /// Each attribute instance holds its own options, which its property setters change.
        /// </summary>
        private ValidationOptionsV3 m_Options;

        public ValidateModelV3Attribute()
        {
            m_Options = new ValidationOptionsV3()
            {
                ValidateCredentials = true,
                CredentialsOptions = new CredentialsValidationOptions() {
                    DisallowPasswordMethod = false,
                    DisallowTokenMethod = false,
                    IgnorePasswordMethodIfTokenExists = Credentials_IgnorePasswordMethodIfTokenExists,
                },
                CreateDefaultRequestIfNull = true
            };
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            RalrovoValidationProblems errors = null;
            // Binding errors take priority, and request validation is skipped for them.
            if (!context.ModelState.IsValid)
            {
                // An error with no message falls back to its exception message, e.g. "id: The
                // value is invalid.".
                var allErrors = context.ModelState.Keys.SelectMany(key => context.ModelState[key].Errors.Select(x => string.Format("{0}: {1}", key, !string.IsNullOrEmpty(x.ErrorMessage) ? x.ErrorMessage : x.Exception?.Message))).ToList();
                errors = new RalrovoValidationProblems(null, allErrors);
            }
            else
            {
                object obj;
                // Only an action argument named "request" is validated.
                if(context.ActionArguments.TryGetValue("request", out obj))
                {
                    errors = GlobalRequestValidationV3.Validate(obj, m_Options);
                }
            }

            // Any non-null problems object rejects the request, even with empty lists.
            if (errors != null)
            {
                var result = new ResultV3(V3BaseResultCode.ErrorParsingRequest, "Invalid input.");
                if (errors.Errors?.Count > 0)
                {
                    result.Message = result.Message + " " + string.Join(" ", errors.Errors);
                }
                if (errors.Problems?.Count > 0)
                {
                    result.ValidationProblems = errors.Problems.ToArray();
                }

                // Setting Result stops the action from executing.
                context.Result = new ObjectResult(new ResponseV3<BaseResponseDataV3>(result, null));


                var lf = context.HttpContext.RequestServices.GetService(typeof(ILoggerFactory)) as ILoggerFactory;
                if (lf != null)
                {
                    var logger = lf?.CreateLogger<ValidateModelV3Attribute>();
                    string actionName = (context.ActionDescriptor as ControllerActionDescriptor)?.ActionName;
                    // Non-controller descriptors fall back to route values; a missing key yields
                    // "unknown action".
                    if (actionName == null)
                    {
                        try
                        {
                            string controllerName = context.ActionDescriptor.RouteValues["controller"];
                            string actionName2 = context.ActionDescriptor.RouteValues["action"];
                            actionName = $"route: {controllerName}/{actionName2}";
                        }
                        catch
                        {
                            actionName = "unknown action";
                        }
                    }

                    logger?.LogError("REQ[{0}]: {1}", actionName, result.Message);
                }
            }
        }

    }
}
