/*
 * Seeds a default set of metric mappings for databases older than version 2.5.0. Four mappings
 * pair the Cpu and Io groups with the Usage and Rate metrics, once as Sample and once as
 * Aggregated. Seeding runs only when the mapping store is empty. Each group and metric is created
 * first if no record with its name exists, and then the mapping itself. Failures are logged and
 * skip only the affected group or mapping, so the rest of the seed still proceeds.
 */
using Core;
using Core.EntityFramework.Services;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Predictor.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Models = Predictor.Models;

namespace Predictor.EntityFramework.Seeders
{
  public class MetricMappingSeeder : IContextSeeder
  {
    private readonly IMetricMappingStore _store;
    private readonly IGroupStore _groupStore;
    private readonly IMetricStore _metricStore;
    private readonly ILogger<MetricMappingSeeder> _logger;

    /// <summary>
    /// All four dependencies are required, and a null argument throws ArgumentNullException.
    /// </summary>
    public MetricMappingSeeder(IMetricMappingStore store, IGroupStore groupStore, IMetricStore metricStore, ILoggerFactory loggerFactory)
    {
      if (loggerFactory is null) throw new ArgumentNullException(nameof(loggerFactory));

      _store = store ?? throw new ArgumentNullException(nameof(store));
      _groupStore = groupStore ?? throw new ArgumentNullException(nameof(groupStore));
      _metricStore = metricStore ?? throw new ArgumentNullException(nameof(metricStore));
      _logger = loggerFactory.CreateLogger<MetricMappingSeeder>();
    }

    /// <summary>
    /// Nothing is seeded when dbVersion is 2.5.0 or newer. For example, 2.4.9 seeds and 2.5.0
    /// returns at once.
    /// </summary>
    public async Task SeedDataAsync(Version dbVersion)
    {
      // This object only started existing in 2.5.0, so anything after that will have them anyways.
      if (dbVersion < new Version(2, 5, 0))
      {
        // Each group object is shared by two mappings, so the grouping below collects exactly two
        // mappings under each of Cpu and Io.
        var cpu = new Models.Group
        {
          Name = "Cpu"
        };

        var io = new Models.Group
        {
          Name = "Io"
        };

        // Each metric object is also shared by two mappings. When Cpu is processed, Usage is
        // created for the Sample mapping, and the name check then finds it for the Aggregated
        // mapping, so it is not created twice.
        var usage = new Models.Metric { Name = "Usage" };
        var rate = new Models.Metric { Name = "Rate" };

        var mappings = new List<Models.MetricMapping>
        {
          new()
          {
            Group = cpu,
            Metric = usage,
            Type = Shared.Models.Metrics.MetricType.Sample,
            Category = "DAS Retrieval Scripts",
            View = "Get System Data",
            Path = "/Model/CPU/CPU Usage"
          },
          new()
          {
            Group = cpu,
            Metric = usage,
            Type = Shared.Models.Metrics.MetricType.Aggregated,
            Category = "DAS Retrieval Scripts",
            View = "Get System Data",
            Path = "/Model/CPU/CPU Usage (Aggregated)"
          },
          new()
          {
            Group = io,
            Metric = rate,
            Type = Shared.Models.Metrics.MetricType.Sample,
            Category = "DAS Retrieval Scripts",
            View = "Get System Data",
            Path = "/Model/IO/IO Rate"
          },
          new()
          {
            Group = io,
            Metric = rate,
            Type = Shared.Models.Metrics.MetricType.Aggregated,
            Category = "DAS Retrieval Scripts",
            View = "Get System Data",
            Path = "/Model/IO/IO Rate (Aggregated)"
          }
        };

        // Seeding is all or nothing at this level: if any mapping already exists, none of these
        // four are added, even when some are missing.
        if (await _store.CountAsync() == 0)
        {
          // Grouping lets the code check and create each group once before the mappings that
          // depend on it.
          var groupedMappings = mappings.GroupBy(x => x.Group);

          foreach (var grouping in groupedMappings)
          {
            // The outer try catches exceptions per group, so a throw while handling Cpu still lets
            // Io be attempted.
            try
            {
              var groupName = grouping.Key.Name;
              // The existence check is by name only. An existing group with the same name is not
              // recreated.
              if (await _groupStore.CountAsync(x => x.Name == groupName) == 0)
              {
                _logger.LogDebug($"Group '{grouping.Key.Name}' does not exist.  Creating.");
                var createGroupResult = await _groupStore.CreateAsync(grouping.Key);

                if (createGroupResult.Succeeded)
                {
                  _logger.LogDebug($"Successfully created group '{grouping.Key.Name}'.");
                }
                else
                {
                  _logger.LogError($"Failed to create group '{grouping.Key.Name}'.", createGroupResult.Exception());
                  _logger.LogError($"Failed to create mappings for group '{grouping.Key.Name}'.  See previous errors.");

                  // If a group cannot be created, all of its mappings are skipped, and processing
                  // moves to the next group.
                  continue;
                }
              }

              foreach (var mapping in grouping)
              {
                // The inner try isolates each mapping, so one mapping's exception does not abort
                // its sibling in the same group.
                try
                {
                  var metricName = mapping.Metric.Name;
                  // As with groups, a metric counts as present when any record has the same name.
                  if (await _metricStore.CountAsync(x => x.Name == metricName) == 0)
                  {
                    _logger.LogDebug($"Metric '{mapping.Metric.Name}' does not exist.  Creating.");
                    var createMetricResult = await _metricStore.CreateAsync(mapping.Metric);

                    if (createMetricResult.Succeeded)
                    {
                      _logger.LogDebug($"Successfully created metric '{mapping.Metric.Name}'.");
                    }
                    else
                    {
                      _logger.LogError($"Failed to create metric '{mapping.Metric.Name}'.", createMetricResult.Exception());
                      _logger.LogError($"Failed to create mappings for group '{grouping.Key.Name}' and metric '{mapping.Metric.Name}'.  See previous errors.");

                      // A failed metric creation skips only this mapping. The group's other
                      // mapping still tries again on its own.
                      continue;
                    }
                  }

                  // The mapping is created only after both its group and its metric exist or were
                  // just created successfully.
                  var createMappingResult = await _store.CreateAsync(mapping);

                  if (createMappingResult.Succeeded)
                  {
                    _logger.LogDebug($"Successfully created mapping for group '{grouping.Key.Name}', metric '{mapping.Metric.Name}', and type '{mapping.Type}'.");
                  }
                  else
                  {
                    _logger.LogError($"Failed to create mapping for group '{grouping.Key.Name}', metric '{mapping.Metric.Name}', and type '{mapping.Type}'.", createMappingResult.Exception());
                    // A failed mapping is logged but does not stop the loop. The remaining
                    // mappings are still attempted.
                    _logger.LogError($"Failed to create mappings for group '{grouping.Key.Name}', metric '{mapping.Metric.Name}', and type '{mapping.Type}'.  See previous errors.");
                  }
                }
                catch (Exception ex)
                {
                  _logger.LogError($"Failed to create mapping for group '{grouping.Key.Name}', metric '{mapping.Metric.Name}', and type '{mapping.Type}'.", ex);
                }
              }
            }
            catch (Exception ex)
            {
              _logger.LogError($"Failed to create mappings for group '{grouping.Key.Name}'.", ex);
            }
          }
        }
      }
    }
  }
}
