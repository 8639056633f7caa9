/*
 * Binds a request value to an enum or nullable enum property. It first tries the value as a number
 * that is a defined enum value, then as a member name or `EnumMember` attribute value. If neither
 * matches, it records a model-state error and a failed result.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;


namespace Hre.Api.Mvc
{
    public class EnumMemberValueBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }

            if (bindingContext.ModelMetadata.IsEnum == false)
            {
                throw
                    new InvalidOperationException($"Cannot use custom model binder {nameof(EnumMemberValueBinder)} for non Enum type: {bindingContext.ModelMetadata.ModelType.Name} on field {bindingContext.FieldName}");
            }

            var fieldName = bindingContext.FieldName;
            var valueResult = bindingContext.ValueProvider.GetValue(fieldName);
            var modelType = bindingContext.ModelMetadata.ModelType;

            if (bindingContext.ModelMetadata.IsNullableValueType)
            {
                // For a nullable enum, an empty or whitespace value binds to null as a success
                // instead of producing an error.
                if (string.IsNullOrWhiteSpace(valueResult.FirstValue))
                {
                    bindingContext.Result = ModelBindingResult.Success(null);
                    return Task.CompletedTask;
                }

                // Unwraps `Nullable<T>` so the `Enum` calls below receive the enum type itself.
                // `GetUnderlyingType` returns null for a non-nullable type, which is why
                // `modelType` is the fallback.
                modelType = Nullable.GetUnderlyingType(modelType) ?? modelType;
            }

            // A number binds only when it is a defined value of the enum; any other number
            // falls through to name matching.
            if (int.TryParse(valueResult.FirstValue, out int intValue) && Enum.IsDefined(modelType, Enum.ToObject(modelType, intValue)))
            {
                var intEnumValue = Enum.Parse(modelType, valueResult.FirstValue);
                bindingContext.Result = ModelBindingResult.Success(intEnumValue);
            }
            else
            {
                foreach (var enumValue in modelType.GetEnumValues())
                {
                    var enumMemberInfo = modelType.GetMember(enumValue.ToString()).FirstOrDefault(m => m.DeclaringType == modelType);
                    if (enumMemberInfo != null)
                    {
                        var enumMemberAttribute = enumMemberInfo.GetCustomAttribute<EnumMemberAttribute>();
                        // The attribute value replaces the member name when present, and the
                        // comparison is exact and case-sensitive. For example, a member
                        // `InProgress` marked `[EnumMember(Value = "in-progress")]` binds from
                        // "in-progress" but not from "InProgress".
                        var name = (enumMemberAttribute?.Value ?? enumMemberInfo.Name);
                        if (name == valueResult.FirstValue)
                        {
                            var enumMemberValue = Enum.Parse(modelType, enumMemberInfo.Name);
                            bindingContext.Result = ModelBindingResult.Success(enumMemberValue);
                            return Task.CompletedTask;
                        }
                    }
                }

                // This is reached when neither a number nor any name matched, including when the
                // value is missing.
                bindingContext.ModelState.TryAddModelError(bindingContext.FieldName,
                    $"The value '{valueResult.FirstValue}' is not valid for {bindingContext.FieldName}.");
                bindingContext.Result = ModelBindingResult.Failed();
            }

            return Task.CompletedTask;
        }
    }
}
