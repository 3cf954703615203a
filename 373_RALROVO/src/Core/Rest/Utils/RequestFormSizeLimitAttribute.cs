/*
 * An MVC authorization filter attribute that limits how many form values an action accepts.
 * Authorization filters run before model binding, so it can install a FormFeature built with its
 * own FormOptions before the form is read.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace RALROVO.Core.Rest.Utils {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class RequestFormSizeLimitAttribute : Attribute, IAuthorizationFilter, IOrderedFilter {
        private readonly FormOptions m_FormOptions = new FormOptions();
        /// <summary>
        /// Sets this filter's position relative to other ordered filters.
        /// </summary>
        public int Order { get; set; }

        public RequestFormSizeLimitAttribute(int valueCountLimit) {
            m_FormOptions.ValueCountLimit = valueCountLimit;
        }

        public void OnAuthorization(AuthorizationFilterContext context) {
            var features = context.HttpContext.Features;
            var formFeature = features.Get<IFormFeature>();

            // Only applies when the form has not been parsed yet; a form that was already read
            // keeps its original limits.
            if (formFeature == null || formFeature.Form == null) {
                features.Set<IFormFeature>(new FormFeature(context.HttpContext.Request, m_FormOptions));
            }
        }
    }
}
