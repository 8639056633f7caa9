/*
 * Name and type of the object a script result refers to.
 */
namespace Shared.Services.Responses.ExecuteScript
{
    public class ExecuteScriptObject
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
