using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;

namespace Core.Extensions
{
	/// <summary>
	/// Extensions to <see cref="IConfigurationBuilder"/>.
	/// </summary>
	public static class IConfigurationBuilderExtensions
	{
		/// <summary>
		/// Adds a JSON configuration source to <paramref name="builder"/>.
		/// </summary>
		/// <param name="builder">The <see cref="IConfigurationBuilder"/> to add to.</param>
		/// <param name="path">Path relative to the base path stored in <see cref="IConfigurationBuilder.Properties"/> of <paramref name="builder"/>.</param>
		/// <param name="optional">Determines if file is optional.</param>
		/// <param name="reloadOnChange">Determines whether the source will be loaded if the underlying file changes.</param>
		public static IConfigurationBuilder AddJsonFileIfExists(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
		{
			if (builder == null)
			{
				throw new ArgumentNullException("builder");
			}

			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}

			// A relative path is resolved against the builder's base path, not the current
			// working directory.
			var baseProvider = builder.GetFileProvider() as PhysicalFileProvider;
			var file = new FileInfo(baseProvider != null ? Path.Combine(baseProvider.Root, path) : path);

			// The provider is rooted at the file's own directory so that the bare file name
			// resolves. A missing file adds no source at all, so a file created later is never
			// picked up, whatever optional says.
			return file.Exists ? builder.AddJsonFile(new PhysicalFileProvider(file.Directory?.FullName ?? file.DirectoryName), file.Name, optional, reloadOnChange) : builder;
		}
	}
}
