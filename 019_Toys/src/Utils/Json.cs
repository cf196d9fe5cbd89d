using System.Text.Json;

namespace Utils
{
	/// <summary>
	/// Reads JSON text into the public fields of a serializable type.
	/// </summary>
	public static class Json
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static bool TryDeserialize<T>(string json, out T value)
		{
			try
			{
				value = JsonSerializer.Deserialize<T>(json, options);
				return true;
			}
			catch (JsonException)
			{
				value = default(T);
				return false;
			}
		}
	}
}
