/*
 * String-keyed entity that carries only a display name.
 */
using Core.EntityFramework.Entities;

namespace Predictor.EntityFramework.Entities
{
    public class Group : GenericEntity<string>
    {
        public string Name { get; set; }
    }
}
