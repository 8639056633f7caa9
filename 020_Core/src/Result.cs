using System.Collections.Generic;
using System.Linq;

namespace Core
{
	/// <summary>
	/// Represents the result of an operation in a REST based environment
	/// </summary>
	public class Result : IResult
	{
		/// <summary>
		/// Only Failure fills this list, so the shared Success instance always has no errors.
		/// </summary>
		private readonly List<System.Exception> _errors = new List<System.Exception>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Result"/> class.
		/// </summary>
		protected Result()
		{
		}

		/// <summary>
		/// an immutable result representing a successful operation
		/// </summary>
		public static Result Success { get; } = new Result {Succeeded = true};

		/// <summary>
		/// When this property is <see langword="false"/>, this result
		/// represents a failed operation
		/// </summary>
		public bool Succeeded { get; protected set; }

		/// <summary>
		/// Returns the list of <see cref="System.Exception"/> objects
		/// relating to why this operation failed.
		/// </summary>
		public IEnumerable<System.Exception> Errors
		{
			get { return _errors; }
		}

		/// <summary>
		/// Creates a new <see cref="Result"/> representing a failed operation
		/// </summary>
		/// <param name="errors">a list of exceptions describing what went wrong in the failed operation</param>
		public static Result Failure(params System.Exception[] errors)
		{
			// Calling Failure() with no arguments gives a failure with an empty error list, and
			// ToString then prints just "Failed".
			var result = new Result {Succeeded = false};

			// The array is null only when a caller passes null explicitly. Null entries inside the
			// array are stored as they are.
			if (errors != null)
			{
				result._errors.AddRange(errors);
			}

			return result;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			if (Succeeded)
			{
				return "Succeeded";
			}

			// Any() keeps an error-free failure from printing a dangling " : ".
			return _errors.Any() ? "Failed : " + string.Join(", ", Errors.Select(x => x.Message)) : "Failed";
		}
	}

	/// <summary>
	/// Wrapper for ApplicationResults which allows us to return ApplicationResult&lt;SomeType&gt; and get a some result with some value
	/// </summary>
	/// <typeparam name="T">the value type contained in the result</typeparam>
	public class Result<T> : IResult
	{
		private readonly List<System.Exception> _errors = new List<System.Exception>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Result{T}"/> class.
		/// </summary>
		protected Result()
		{
		}

		/// <summary>
		/// When this property is <see langword="false"/>, this result
		/// represents a failed operation
		/// </summary>
		public bool Succeeded { get; protected set; }

		/// <summary>
		/// Returns the list of <see cref="System.Exception"/> objects
		/// relating to why this operation failed.
		/// </summary>
		public IEnumerable<System.Exception> Errors
		{
			get { return _errors; }
		}

		/// <summary>
		/// Returns the represented value if the operation was successful internally, otherwise returns the default value of type <typeparamref name="T"/>.
		/// </summary>
		public T Value { get; protected set; }


		/// <summary>
		/// Creates a new <see cref="Result"/> representing a successful operation
		/// </summary>
		/// <param name="resultValue">The instance of the specified value resulting from this operation</param>
		public static Result<T> Success(T resultValue)
		{
			return new Result<T> { Succeeded = true, Value = resultValue };
		}

		/// <summary>
		/// Creates a new <see cref="Result"/> representing a failed operation
		/// </summary>
		/// <param name="errors">a list of exceptions describing what went wrong in the failed operation</param>
		public static Result<T> Failure(params System.Exception[] errors)
		{
			// Value stays default(T) on failure, so callers must check Succeeded before reading
			// it.
			var result = new Result<T> {Succeeded = false};

			if (errors != null)
			{
				result._errors.AddRange(errors);
			}

			return result;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			if (Succeeded)
			{
				// The value is formatted by interpolation, so a null value prints "Succeeded : ".
				return $"Succeeded : {Value}";
			}

			return _errors.Any() ? "Failed : " + string.Join(", ", Errors.Select(x => x.Message)) : "Failed";
		}
	}
}
