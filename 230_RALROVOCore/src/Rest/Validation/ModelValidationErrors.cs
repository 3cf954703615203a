/*
 * Collects model-state errors as "key: message" strings, such as "Name: Required", using the
 * exception message when an error has no text. The list constructor keeps the list it is given.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Rest.Validation
{
    public class ModelValidationErrors
    {
        public List<string> Errors { get; }

        public ModelValidationErrors(List<string> errors)
        {
            Errors = errors;
        }

        public ModelValidationErrors(ModelStateDictionary modelState)
        {
            Errors = modelState.Keys.SelectMany(key => modelState[key].Errors.Select(x => $"{key}: {(string.IsNullOrEmpty(x.ErrorMessage) ? x.Exception?.Message : x.ErrorMessage)}")).ToList();
        }
    }
}
