/*
 * Flattens model-binding errors into "key: message" strings, using the exception message when an
 * error has no text; the second constructor wraps a list that is already built.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Rest.Validation
{
	public class ModelValidationErrors
	{
		public List<string> Errors { get; }

		public ModelValidationErrors(ModelStateDictionary modelState)
		{
			// A key with three errors yields three entries, each prefixed with that key.
			Errors = modelState.Keys
				.SelectMany(key => modelState[key].Errors.Select(x => $"{key}: {(!string.IsNullOrEmpty(x.ErrorMessage) ? x.ErrorMessage : x.Exception?.Message)}"))
				.ToList();
		}

		public ModelValidationErrors(List<string> errors)
		{
			Errors = errors;
		}
	}
}
