using Core.Exceptions;
using System;
using System.Linq;

namespace Core.Extensions
{
	/// <summary>
	/// Extensions that assist <see cref="IResult"/> interactions. 
	/// </summary>
	public static class ResultExtensions
	{
		/// <summary>
		/// Determines whether the result has a <see cref="NotFoundException"/> error.
		/// </summary>
		/// <returns>
		///   <c>true</c> if the specified result is not found failure; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNotFoundFailure(this IResult result)
		{
			if (result == null) throw new ArgumentNullException("result");
			// Succeeded is checked first, so errors on a successful result are ignored.
			return !result.Succeeded && result.Errors.OfType<NotFoundException>().Any();
		}

		/// <summary>
		/// Determines whether the result has a <see cref="AlreadyExistsException"/> error.
		/// </summary>
		/// <returns>
		///   <c>true</c> if the specified result is an already exists failure; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsAlreadyExistsFailure(this IResult result)
		{
			if (result == null) throw new ArgumentNullException("result");
			return !result.Succeeded && result.Errors.OfType<AlreadyExistsException>().Any();
		}

		/// <summary>
		/// Throws an exception if the <see cref="IResult"/> is a failed result.
		/// </summary>
		/// <param name="result">The result.</param>
		public static void ThrowOnFailure(this IResult result)
		{
			if (result == null)
				throw new ArgumentNullException("result");
			// Throwing a stored exception object replaces its stack trace with this location.
			if (!result.Succeeded)
				throw result.Exception();
		}

		/// <summary>
		/// Creates an <see cref="System.Exception"/> from a failed <see cref="IResult"/>.
		/// </summary>
		/// <param name="result">The result.</param>
		public static Exception? Exception(this IResult result)
		{
			if (result == null)
				throw new ArgumentNullException("result");
			if (result.Succeeded)
				return null;

			// This order matters: several errors are wrapped together, none gives a generic
			// exception, and a single error is returned as it is.
			if (result.Errors.Count() > 1)
				return new AggregateException(result.Errors);
			
			// A failure with no recorded errors still yields an exception, so ThrowOnFailure
			// always throws for a failure.
			if (!result.Errors.Any())
				return new Exception("Unknown failure.");

			return result.Errors.First();
		}

		/// <summary>
		/// The errors as one exception, as a failed result gives it.
		/// </summary>
		public static Exception? Exception(this System.Collections.Generic.IEnumerable<Exception> errors)
		{
			return Result.Failure(errors?.ToArray()).Exception();
		}
	}
}
