/*
 * Holds one name; within Shared.Services.Responses, the identifier System refers to this class.
 */
namespace Shared.Services.Responses
{
    public class System
    {
        public string Name { get; set; }
    }
}
