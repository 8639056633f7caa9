/*
 * Hre options, with every setting inherited from AnalyticOptions.
 */
using Shared.Configuration;

namespace Hre.Configuration
{
    public class HreOptions : AnalyticOptions
    {

    }
}
