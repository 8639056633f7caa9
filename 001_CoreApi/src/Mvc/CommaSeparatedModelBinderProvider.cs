/*
 * Supplies the comma-separated binder only for model properties marked with
 * CommaSeparatedAttribute whose type is a generic collection or a sequence that a List can fill.
 * The element type is taken from the property type, and MVC builds a binder for that element type.
 * CommaSeparatedModelBinder of that element type is then created by reflection with this binder
 * and the logger factory. Every other case returns null, so the next provider is tried.
 */
using Core.Attributes;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Core.Api.Mvc
{
    public class CommaSeparatedModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder? GetBinder(ModelBinderProviderContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var type = context.Metadata.ContainerType;
            // The attribute is looked up by reflection on the declaring property; a parameter or
            // top-level model has no container type, so it gets no binder here.
            if (type?.GetProperty(context.Metadata.PropertyName)?.GetCustomAttribute<CommaSeparatedAttribute>() == null)
            {
                return null;
            }

            // Arrays are left to other providers.
            if (context.Metadata.ModelType.IsArray)
            {
                return null;
            }

            var loggerFactory = context.Services.GetRequiredService<ILoggerFactory>();
            // ICollection<T> types such as List<int> or HashSet<string> are bound directly; the
            // element type is the first generic argument of the model type, int for List<int>.
            Type genericCollection = GetGenericInterface(context.Metadata.ModelType, typeof(ICollection<>));
            if (genericCollection != null)
            {
                Type genericType = genericCollection.GenericTypeArguments[0];

                var modelBinding = context.CreateBinder(context.MetadataProvider.GetMetadataForType(genericType));
                return (IModelBinder?)Activator.CreateInstance(typeof(CommaSeparatedModelBinder<>).MakeGenericType(genericCollection.GenericTypeArguments), modelBinding, loggerFactory);
            }

            // Otherwise an interface such as IEnumerable<T> or IReadOnlyList<T> is accepted only
            // when a List<T> can be assigned to it.
            Type genericEnumerable = GetGenericInterface(context.Metadata.ModelType, typeof(IEnumerable<>));
            if (genericEnumerable != null)
            {
                Type genericList = typeof(List<>).MakeGenericType(genericEnumerable.GenericTypeArguments);
                if (context.Metadata.ModelType.GetTypeInfo().IsAssignableFrom(genericList.GetTypeInfo()))
                {
                    Type genericType = genericEnumerable.GenericTypeArguments[0];

                    var modelBinding = context.CreateBinder(context.MetadataProvider.GetMetadataForType(genericType));
                    return (IModelBinder?)Activator.CreateInstance(typeof(CommaSeparatedModelBinder<>).MakeGenericType(genericEnumerable.GenericTypeArguments), modelBinding, loggerFactory);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the given type itself, not the interface, when the type is generic and is either
        /// the interface definition or implements a generic interface with that definition;
        /// non-generic types return null even when they implement the interface.
        /// </summary>
        private Type GetGenericInterface(Type type, Type interfaceType)
        {
            if (!type.GetTypeInfo().IsGenericType)
            {
                return null;
            }

            if (type.GetGenericTypeDefinition() == interfaceType)
            {
                return type;
            }

            if (type.GetInterfaces().Where(x => x.IsGenericType).Select(x => x.GetGenericTypeDefinition()).Any(i => i.GetGenericTypeDefinition() == interfaceType))
            {
                return type;
            }
            return null;
        }
    }
}
