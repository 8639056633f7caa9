using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Core.Serialization
{
	/// <summary>
	/// Serializes and deserializes (to and from) data in JSON format
	/// </summary>
	public class JsonSerializer : ISerializer
	{
		/// <summary>
		/// Deserializes the data in JSON format, returning an instance of <typeparamref name="T"/>
		/// </summary>
		/// <typeparam name="T">The type to deserialize and return</typeparam>
		/// <param name="value">The JSON to be deserialized to an instance of <typeparamref name="T"/></param>
		public T Deserialize<T>(string value)
		{
			// This uses JsonConvert's global default settings, so converters from this library
			// apply only if they are registered there or passed through the settings overload.
			return JsonConvert.DeserializeObject<T>(value);
		}

		/// <summary>
		/// Deserializes the data in JSON format, returning an instance of <paramref name="type"/>
		/// </summary>
		/// <param name="value">The JSON to be deserialized to an instance of <paramref name="type"/></param>
		/// <param name="type">The type to deserialize and return</param>
		public object Deserialize(string value, System.Type type)
		{
			return JsonConvert.DeserializeObject(value, type);
		}

		/// <summary>
		/// Deserializes the data in JSON format using supplied settings, returning an instance of <typeparamref name="T"/>
		/// </summary>
		/// <param name="value">The JSON to be deserialized to an instance of <typeparamref name="T"/></param>
		/// <param name="settings">Settings used to control how the data is deserialized</param>
		/// <typeparam name="T">The type to deserialize and return</typeparam>
		public T Deserialize<T>(string value, JsonSerializerSettings settings)
		{
			return JsonConvert.DeserializeObject<T>(value, settings);
		}

		/// <summary>
		/// Deserializes the data in JSON format asynchronously, returning an instance of <typeparamref name="T"/>
		/// </summary>
		/// <typeparam name="T">The type to deserialize and return</typeparam>
		/// <param name="value">The JSON to be deserialized to an instance of <typeparamref name="T"/></param>
		public Task<T> DeserializeAsync<T>(string value)
		{
			// StartNew schedules on TaskScheduler.Current, which is the thread pool unless the
			// call comes from a task on another scheduler. The work is CPU-bound and only moved
			// off the calling thread. Exceptions surface when the task is awaited, not when the
			// method is called.
			return Task.Factory.StartNew(() => Deserialize<T>(value));
		}

		/// <summary>
		/// Deserializes the data in JSON format asynchronously, returning an instance of <paramref name="type"/>
		/// </summary>
		/// <param name="value">The JSON to be deserialized to an instance of <paramref name="type"/></param>
		/// <param name="type">The type to deserialize and return</param>
		public Task<object> DeserializeAsync(string value, System.Type type)
		{
			// Same scheduling and exception timing as the generic overload.
			return Task.Factory.StartNew(() => Deserialize(value, type));
		}

		/// <summary>
		/// Deserializes the data in JSON format asynchronously using supplied settings, returning an instance of <typeparamref name="T"/>
		/// </summary>
		/// <param name="value">The JSON to be deserialized to an instance of <typeparamref name="T"/></param>
		/// <param name="settings">Settings used to control how the data is deserialized</param>
		/// <typeparam name="T">The type to deserialize and return</typeparam>
		public Task<T> DeserializeAsync<T>(string value, JsonSerializerSettings settings)
		{
			return Task.Factory.StartNew(() => Deserialize<T>(value, settings));
		}

		/// <summary>
		/// Serializes the supplied instance as JSON
		/// </summary>
		/// <param name="obj">The instance to be serialized as JSON</param>
		public string Serialize(object obj)
		{
			// This uses global default settings with no indentation.
			return JsonConvert.SerializeObject(obj);
		}

		/// <summary>
		/// Serializes the supplied instance as JSON with support for indentation
		/// </summary>
		/// <param name="obj">The instance to be serialized as JSON</param>
		/// <param name="formatting">Indicates whether the output JSON should be indented</param>
		public string Serialize(object obj, Formatting formatting)
		{
			return JsonConvert.SerializeObject(obj, formatting);
		}

		/// <summary>
		/// Serializes the supplied instance as JSON with support for indentation and settings
		/// </summary>
		/// <param name="obj">The instance to be serialized as JSON</param>
		/// <param name="formatting">Indicates whether the output JSON should be indented</param>
		/// <param name="settings">Settings used to control how the JSON is created</param>
		public string Serialize(object obj, Formatting formatting, JsonSerializerSettings settings)
		{
			// The settings are passed through to JsonConvert unchanged.
			return JsonConvert.SerializeObject(obj, formatting, settings);
		}

		/// <summary>
		/// Serializes the supplied instance as JSON asynchronously
		/// </summary>
		/// <param name="obj">The instance to be serialized as JSON</param>
		public Task<string> SerializeAsync(object obj)
		{
			// The object is captured and serialized later on another thread. Changing it before
			// the task completes can change the output.
			return Task.Factory.StartNew(() => Serialize(obj));
		}

		/// <summary>
		/// Serializes the supplied instance as JSON with support for indentation asynchronously
		/// </summary>
		/// <param name="obj">The instance to be serialized as JSON</param>
		/// <param name="formatting">Indicates whether the output JSON should be indented</param>
		public Task<string> SerializeAsync(object obj, Formatting formatting)
		{
			// Same capture rule: the state of obj when the task runs is what gets written.
			return Task.Factory.StartNew(() => Serialize(obj, formatting));
		}

		/// <summary>
		/// Serializes the supplied instance as JSON with support for indentation and settings asynchronously
		/// </summary>
		/// <param name="obj">The instance to be serialized as JSON</param>
		/// <param name="formatting">Indicates whether the output JSON should be indented</param>
		/// <param name="settings">Settings used to control how the JSON is created</param>
		public Task<string> SerializeAsync(object obj, Formatting formatting, JsonSerializerSettings settings)
		{
			// The settings object is also read only when the task runs, so it must not be changed
			// before then.
			return Task.Factory.StartNew(() => Serialize(obj, formatting, settings));
		}
	}
}
