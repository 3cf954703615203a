/*
 * Validates the Data payload of a GlobalRequest, either through the generic type or by reflection
 * on any object. When Data is null it first stores a new default instance, so validation sees an
 * object wherever one can be created.
 */
using System;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core.Rest.RemoteData;
using System.Reflection;

namespace RALROVO.Core.Rest.Validation
{
	public static class GlobalRequestValidation
	{
		public static RalrovoValidationProblems Validate<T>(GlobalRequest<T> globalRequest) where T : new()
		{
			if (globalRequest.Data == null)
				globalRequest.Data = new T();

			return GetValidatedDataErrors(globalRequest.Data);
		}

		public static RalrovoValidationProblems Validate(object globalRequest)
		{
			var globalRequestType = globalRequest.GetType();
			if (globalRequestType.IsGenericType && globalRequestType.GetGenericTypeDefinition() == typeof(GlobalRequest<>))
			{
				PropertyInfo pi;
				if((pi = globalRequestType.GetProperty("Data")) != null)
				{
					var d = pi == null ? null : pi.GetValue(globalRequest);
					if(d == null)
					{
						// If creating the instance fails, for example because the type has no
						// parameterless constructor, the error is swallowed and d stays null,
						// which GetValidatedDataErrors treats as no problems.
						try
						{
							d = Activator.CreateInstance(pi.PropertyType);
							pi.SetValue(globalRequest, d);
						}
						catch
						{ 
						}
					}
				
					return GetValidatedDataErrors(d);
				}
			}
			
			// Anything that is not a GlobalRequest<> gives null, meaning no problems.
			return null;
		}
		
		/// <summary>
		/// Only IRalrovoValidatable objects are validated; all others give null, meaning no
		/// problems.
		/// </summary>
		private static RalrovoValidationProblems GetValidatedDataErrors(object obj)
		{
			if (obj is IRalrovoValidatable ralrovoValidatable)
			{
				return ralrovoValidatable == null ? null : RalrovoValidationContext.Validate("data", ralrovoValidatable, true);
			}
			return null;
		}
	}
}
