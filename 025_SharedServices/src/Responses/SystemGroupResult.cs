/*
 * A named, numbered system group whose Contents lists member system names, starting as an empty
 * list.
 */
using System.Collections.Generic;

namespace Shared.Services.Responses
{
    public class SystemGroupResult
    {
        public SystemGroupResultContent Contents { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
    }

    public class SystemGroupResultContent
    {
        public ICollection<string> System { get; set; } = new List<string>();
    }
}
