/*
 * Converts between ValidationResult and exceptions, and reduces a set of results to the one that
 * matters most. Errors map to a plain Exception and warnings to WarningException, and the reverse
 * conversion maps them back.
 */
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.Core.Extensions
{
	public static class ValidationResultExtensions
	{
		public static Exception ToException(this ValidationResult result)
		{
			if (result != null)
			{
				// Levels below Warning, and a null result, produce no exception.
				if (result.Level >= ValidationResult.ResultLevel.Error)
				{
					return new Exception(result.Message);
				}

				if (result.Level >= ValidationResult.ResultLevel.Warning)
				{
					return new WarningException(result.Message);
				}
			}

			return null;
		}

		public static ValidationResult ToValidationResult(this Exception exception)
		{
			if (exception != null)
			{
				if (exception is WarningException)
				{
					return ValidationResult.CreateWarning(exception.Message);
				}

				// Any exception other than WarningException counts as an error.
				return ValidationResult.CreateError(exception.Message);
			}

			return null;
		}

		/// <summary>
		/// Returns the first result at Error level or above without reading further; otherwise
		/// returns the highest-level non-null result, or OK when only nulls were seen. For example,
		/// Warning, null, Error yields the Error.
		/// </summary>
		public static ValidationResult PickHighestPriorityResult(this IEnumerable<ValidationResult> pool)
		{
			//Пустой список = нет проблем
			if (pool == null)
			{
				return ValidationResult.OK;
			}

			using (var enumerator = pool.GetEnumerator())
			{
				//Пустой список = нет проблем
				if (!enumerator.MoveNext())
				{
					return ValidationResult.OK;
				}

				ValidationResult highestPriority = null;
				do
				{
					//Найдена ошибка = больше не нужно искать, просто возвращаем её
					if (enumerator.Current != null && enumerator.Current.Level >= ValidationResult.ResultLevel.Error)
					{
						return enumerator.Current;
					}

					if (enumerator.Current != null)
					{
						if (highestPriority == null || highestPriority.Level < enumerator.Current.Level)
						{
							highestPriority = enumerator.Current;
						}
					}

				} while (enumerator.MoveNext());
				return highestPriority ?? ValidationResult.OK;
			}
		}
	}
}
