/*
 * An interval identified only by a name, which ToString returns unchanged.
 */
namespace Shared.Services.Constraints
{
    public class DefinedInterval : IInterval
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
