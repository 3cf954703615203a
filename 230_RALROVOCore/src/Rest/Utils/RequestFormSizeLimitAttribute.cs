/*
 * Lets a controller or action limit how many values the request form may contain, by installing a
 * form feature built with that limit before anything reads the form.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Filters;
using System;

namespace RALROVO.Core.Rest.Utils
{
    [AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class RequestFormSizeLimitAttribute : Attribute, IAuthorizationFilter, IOrderedFilter
    {
        public int Order { get; set; }

        private readonly FormOptions m_FormOptions;

        public RequestFormSizeLimitAttribute(int valueCountLimit)
        {
            m_FormOptions = new FormOptions()
            {
                ValueCountLimit = valueCountLimit
            };
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            IFeatureCollection features = context.HttpContext.Features;
            IFormFeature formFeature = features.Get<IFormFeature>();
            // As an authorization filter, this runs before model binding. If the form has already
            // been read, the existing feature is kept and the limit has no effect.
            if (formFeature == null || formFeature.Form == null)
            {
                features.Set<IFormFeature>(new FormFeature(context.HttpContext.Request, m_FormOptions));
            }
        }
    }
}
