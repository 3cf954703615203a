/*
 * Has the same shape as ModelValidationErrors: each model-state error becomes "key: message",
 * taking the exception message when ErrorMessage is empty. The list constructor stores the
 * caller's list without copying it.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Rest.ValidationV3
{
    public class ModelValidationErrorsV3
    {
        public List<string> Errors { get; }

        public ModelValidationErrorsV3(List<string> errors)
        {
            Errors = errors;
        }

        public ModelValidationErrorsV3(ModelStateDictionary modelState)
        {
            Errors = modelState.Keys.SelectMany(key => modelState[key].Errors.Select(x => $"{key}: {(string.IsNullOrEmpty(x.ErrorMessage) ? x.Exception?.Message : x.ErrorMessage)}")).ToList();
        }
    }
}
