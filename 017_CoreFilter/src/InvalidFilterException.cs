/*
 * Exceptions for filter text that cannot be turned into a predicate. The operator subclass records
 * the operator and, in its longer form, the property name and type name, for callers that catch
 * it. Because it derives from InvalidFilterException, catching the base type covers both.
 */
using System;

namespace Core.Filter
{
    public class InvalidFilterException : Exception
    {
        public InvalidFilterException(string message) : base(message)
        {
        }

        public InvalidFilterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class InvalidFilterOperationException : InvalidFilterException
    {
        /// <summary>
        /// This form leaves PropertyName and PropertyType null; FilterVisitor uses it for operator
        /// tokens it does not handle.
        /// </summary>
        public InvalidFilterOperationException(string filterOperator)
            : base("Operator '" + filterOperator + "' is not supported.")
        {
            FilterOperator = filterOperator;
        }

        public InvalidFilterOperationException(string filterOperator, string property, string propertyType) 
            : base($"Operator '{filterOperator}' is not supported on property '{property}' type '{propertyType}'.")
        {
            // In this form, a null or empty property or type name makes the constructor itself
            // throw ArgumentNullException instead of producing this exception.
            if (string.IsNullOrEmpty(property)) throw new ArgumentNullException(nameof(property));
            if (string.IsNullOrEmpty(propertyType)) throw new ArgumentNullException(nameof(propertyType));

            FilterOperator = filterOperator;
            PropertyName = property;
            PropertyType = propertyType;
        }

        public string FilterOperator { get; set; }

        public string PropertyName { get; set; }

        public string PropertyType { get; set; }

    }
}
