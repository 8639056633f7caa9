namespace Identity.Models;

/// <summary>
/// Setting type.
/// </summary>
public enum SettingType
{
	/// <summary>
	/// Global setting.
	/// </summary>
	Global = 0,
}
