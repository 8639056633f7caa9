/*
 * Parses the text of a hardware definition file into a HardwareDefinitionFile, line by line. A
 * header line sets the file version and is passed to the optional revision check, and blank and
 * ';' comment lines are skipped. Every other line is split into tokens whose first token selects a
 * helper that builds a CPU, controller, disk or instance definition. Helpers return null for lines
 * with too few fields. Any exception other than InvalidOperationException is logged and drops only
 * that line, so a partly bad file still yields the rest of its definitions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Predictor.Models.Hardware;
using Core.Extensions;

namespace Predictor.Services.Parsers
{
    /// <summary>
    /// An implementation of the Hardware Definition File Parser that is based
    /// on the MideNo definition files.
    /// </summary>
    public class TqTqmParser : IHardwareDefinitionParser
    {
        #region Properties
        private readonly ILogger<TqTqmParser> _logger;
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructs a new <see cref="TqTqmParser" />.
        /// </summary>
        /// <param name="loggerFactory">The logger factory to use for creating class-specific logger instances.</param>
        public TqTqmParser(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            _logger = loggerFactory.CreateLogger<TqTqmParser>();
        }
        #endregion

        #region Methods

        /// <see cref="IHardwareDefinitionParser.ParseAsync" />
        public Task<HardwareDefinitionFile> ParseAsync(string contents, Action<DefinitionFileVersion> revisionCheckPredicate = null)
        {
            _logger.LogTrace("Parsing string contents: " + Environment.NewLine + contents);

            var definitionFile = new HardwareDefinitionFile();
            // Both null and empty strings throw ArgumentNullException. A whitespace-only string
            // passes and yields a file with no definitions and no version read.
            if (String.IsNullOrEmpty(contents))
                throw new ArgumentNullException(nameof(contents));

            // Both separators are listed so Unix and Windows line endings split the same way.
            // lineNumber then matches the 1-based line in the file, blank lines included.
            var lines = contents.Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
            _logger.LogDebug($"Parsing '{lines.Length}' lines.");

            int lineNumber = 0;
            var skipLine = false;
            foreach (var line in lines)
            {
                lineNumber++;

                // Set by a "; checkSum" line: the line right after it is dropped whatever it
                // holds, since this test runs before the blank-line test.
                if (skipLine)
                {
                    skipLine = false;
                    continue; // Next line
                }

                if (String.IsNullOrWhiteSpace(line))
                    continue; // Skip line

                try
                {
                    var parsedLine = line.Trim();
                    // After splitting on spaces, index 2 holds the revision number and indices 3
                    // and 4 hold a time and a date.
                    if (parsedLine.StartsWith("MideNo_released_equipment_definitions"))
                    {
                        var split = parsedLine.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        // This guard protects only the log message. A shorter header still reaches
                        // Int32.Parse, and the index error goes to the general catch below.
                        if (split.Length >= 5)
                        {
                            _logger.LogDebug($"Parsing revision '{split[2]}', created '{split[3]} {split[4]}'.");
                        }

                        // The pattern "HH:mm:ss yyyy/MM/dd" requires the time token before the
                        // date token, and the result is taken and kept as UTC.
                        definitionFile.Version = new DefinitionFileVersion(
                            Int32.Parse(split[2]),
                            DateTime.ParseExact(
                                split[3] + " " + split[4],
                                "HH:mm:ss yyyy/MM/dd",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
                        );

                        // Because ParseAsync is not async, an exception rethrown from here escapes
                        // the call directly rather than through the returned task.
                        revisionCheckPredicate?.Invoke(definitionFile.Version);

                        // Always begin definition file with version information
                        continue; // Next line
                    }
                    if (parsedLine.StartsWith(";"))
                    {
                        // Only this exact marker, ignoring case, sets the skip; other ';' lines
                        // are simply ignored.
                        if (parsedLine.Equals("; checkSum", StringComparison.OrdinalIgnoreCase))
                        { // Skip next line
                            skipLine = true;
                        }
                        continue; // Next line
                    }

                    // A token is either a double-quoted run, which may contain spaces, or a run of
                    // non-space characters, with quotes then trimmed. For example, CONTROLLER
                    // LINUX_SERIES "Ctl A" 0.2 40 gives CONTROLLER, LINUX_SERIES, Ctl A, 0.2, 40.
                    // The line is non-blank after trimming, so tokens[0] always exists.
                    var tokens = Regex.Matches(parsedLine, "[\\\"].+?[\\\"]|[^ ]+")
                        .Cast<Match>()
                        .Select(m => m.Value.Trim('"'))
                        .ToArray();

                    // The record type is matched case-insensitively. A null from a helper means
                    // the line was already logged as skipped.
                    switch (tokens[0].ToUpperInvariant())
                    {
                        case "CPU":
                            var cpuDefinition = ParseCpuDefinition(tokens, line, lineNumber);
                            if (cpuDefinition == null)
                                continue; // Next line

                            definitionFile.Definitions.Add(cpuDefinition);
                            break;
                        case "CONTROLLER":
                            var controllerDefinition = ParseControllerDefinition(tokens, line, lineNumber);
                            if (controllerDefinition == null)
                                continue; // Next line

                            definitionFile.Definitions.Add(controllerDefinition);
                            break;
                        case "DISK":
                            var diskDefinition = ParseDiskDefinition(tokens, line, lineNumber);
                            if (diskDefinition == null)
                                continue; // Next line

                            definitionFile.Definitions.Add(diskDefinition);
                            break;
                        case "INSTANCE":
                            // Revisions below 13 use the instance layout without memory, and 13
                            // and above use the longer one. This reads the Version set from the
                            // header, so the header has to come before any INSTANCE line.
                            var instance = definitionFile.Version.VersionNumber < 13 ?
                                ParseInstanceDefinition(tokens, line, lineNumber) :
                                ParseInstanceDefinitionWithMemory(tokens, line, lineNumber);
                            if (instance == null)
                                continue; // Next line

                            definitionFile.Definitions.Add(instance);
                            break;
                        case "CPU_ALIAS":
                            // Not supported by Predictor.
                            continue;
                        default:
                            _logger.LogDebug($"Line {lineNumber} is unsupported/unkown type: '{line}'.  Ignoring...");
                            break; // Not a supported hardware definition
                    }
                }
                catch (InvalidOperationException)
                {
                    // Always pass InvalidOperationException; it was likely 
                    // thrown by our revision check predicate.
                    throw;
                }
                catch (Exception ex)
                {
                    // Covers bad number formats, unknown platforms and missing token indexes
                    // alike; only this line is lost, and parsing goes on with the next.
                    _logger.LogError($"Error processing line {lineNumber}.", ex);
                }
            }

            // All the work above is synchronous; the completed task only wraps the finished file.
            return Task.FromResult(definitionFile);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Token layout: type, platform, name, two counts multiplied into TotalCores, threads per
        /// core, MHz, relative performance, then one speedup factor per thread. For example, CPU
        /// WINDOWS_SERIES "M" 2 4 2 2400 1.5 1.0 1.8 gives TotalCores 2*4 = 8, ThreadsPerCore 2,
        /// MHz 2400, RelativePerformance 1.5 and factors [1.0, 1.8].
        /// </summary>
        private CpuDefinition ParseCpuDefinition(IReadOnlyList<string> tokens, string line, int lineNumber)
        {
            if (tokens.Count < 9)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            var relativePerformance = decimal.Parse(tokens[7], NumberStyles.Float, CultureInfo.InvariantCulture);

            // A CPU with zero relative performance is dropped with only a trace message, not
            // reported as an error.
            if (relativePerformance == decimal.Zero)
            {
                _logger.LogTrace($"Line {lineNumber} has 0 for Common Relative Performance.  Skipping value...");
                return null; // Next line
            }

            var divisor = Int32.Parse(tokens[5], CultureInfo.InvariantCulture);
            // Speedup factors start at index 8, so N threads need 8 + N tokens; with 2 threads a
            // line needs at least 10.
            if (tokens.Count < 8 + divisor)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields (speedup factors) for {divisor} threads.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            var definition = new CpuDefinition()
            {
                IsUserDefined = false, // Based on parsing definition files
                Platform = ParsePlatformType(tokens[1]),
                Name = tokens[2],
                TotalCores = Int32.Parse(tokens[3], CultureInfo.InvariantCulture) * Int32.Parse(tokens[4], CultureInfo.InvariantCulture),
                ThreadsPerCore = divisor,
                MHz = Int32.Parse(tokens[6], CultureInfo.InvariantCulture),
                RelativePerformance = relativePerformance,
            };

            // Take uses ThreadsPerCore, so any tokens after the last factor are ignored.
            definition.SpeedupFactors = tokens
                .Skip(8)
                .Take(definition.ThreadsPerCore)
                .Select(x => decimal.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture))
                .ToList();

            return definition;
        }

        private ControllerDefinition ParseControllerDefinition(IReadOnlyList<string> tokens, string line, int lineNumber)
        {
            // Token layout: type, platform, name, overhead, transfer rate; anything after index 4
            // is ignored.
            if (tokens.Count < 5)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            return new ControllerDefinition()
            {
                IsUserDefined = false, // Based on parsing definition files
                Platform = ParsePlatformType(tokens[1]),
                Name = tokens[2],
                Overhead = decimal.Parse(tokens[3], NumberStyles.Float, CultureInfo.InvariantCulture),
                TransferRate = decimal.Parse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture)
            };
        }

        private DiskDefinition ParseDiskDefinition(IReadOnlyList<string> tokens, string line, int lineNumber)
        {
            // Token layout: type, platform, disk kind, name, then index 4 and the transfer rate at
            // index 5. Rotational disks add rpm, cache hit rate and two flags at indices 6 to 9.
            if (tokens.Count < 6)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            // Any kind other than ROTATIONAL, matched ignoring case, is treated as solid state.
            var isRotational = tokens[2].Equals("ROTATIONAL", StringComparison.OrdinalIgnoreCase);
            if (isRotational && tokens.Count < 10)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields for rotational disk.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            var definition = new DiskDefinition()
            {
                IsUserDefined = false, // Based on parsing definition files
                Platform = ParsePlatformType(tokens[1]),
                Name = tokens[3],
                TransferRate = decimal.Parse(tokens[5], NumberStyles.Float, CultureInfo.InvariantCulture),
                Type = isRotational ? DiskType.Rotational : DiskType.SolidState,
            };

            if (isRotational)
            {
                // Index 4 is seek time for rotational disks but overhead for solid-state ones.
                definition.SeekTime = decimal.Parse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture);
                definition.Rpm = decimal.Parse(tokens[6], NumberStyles.Float, CultureInfo.InvariantCulture);
                definition.CacheHitRate = decimal.Parse(tokens[7], NumberStyles.Float, CultureInfo.InvariantCulture);
                // Both flags are integers: any positive value means true, and zero or negative
                // means false.
                definition.Slip = Int32.Parse(tokens[8], CultureInfo.InvariantCulture) > 0;
                definition.UserChangeCache = Int32.Parse(tokens[9], CultureInfo.InvariantCulture) > 0;
            }
            else
            {
                definition.Overhead = decimal.Parse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return definition;
        }

        private InstanceDefinition ParseInstanceDefinition(IReadOnlyList<string> tokens, string line, int lineNumber)
        {
            // Token layout for revisions below 13: type, platform, name, vCPUs, relative
            // performance, transfer rate; Memory and IsCurrent stay unset.
            if (tokens.Count < 6)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            return new InstanceDefinition()
            {
                IsUserDefined = false, // Based on parsing definition files
                Platform = ParsePlatformType(tokens[1]),
                Name = tokens[2],
                VCpus = Int32.Parse(tokens[3], CultureInfo.InvariantCulture),
                RelativePerformance = decimal.Parse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture),
                TransferRate = decimal.Parse(tokens[5], NumberStyles.Float, CultureInfo.InvariantCulture),
            };
        }

        private InstanceDefinition ParseInstanceDefinitionWithMemory(IReadOnlyList<string> tokens, string line, int lineNumber)
        {
            // Token layout for revision 13 and above: memory is inserted at index 4, shifting
            // relative performance and transfer rate to 5 and 6. Index 7 sets IsCurrent when it is
            // nonzero.
            if (tokens.Count < 8)
            {
                _logger.LogError($"Line {lineNumber} has missing required fields.  Skipping...");
                _logger.LogDebug("Line value: '" + line + "'.");
                return null;
            }

            return new InstanceDefinition()
            {
                IsUserDefined = false, // Based on parsing definition files
                Platform = ParsePlatformType(tokens[1]),
                Name = tokens[2],
                VCpus = Int32.Parse(tokens[3], CultureInfo.InvariantCulture),
                Memory = decimal.Parse(tokens[4], NumberStyles.Float, CultureInfo.InvariantCulture),
                RelativePerformance = decimal.Parse(tokens[5], NumberStyles.Float, CultureInfo.InvariantCulture),
                TransferRate = decimal.Parse(tokens[6], NumberStyles.Float, CultureInfo.InvariantCulture),
                IsCurrent = Int32.Parse(tokens[7], NumberStyles.Integer, CultureInfo.InvariantCulture) != 0,
            };
        }

        private PlatformType ParsePlatformType(string systemType)
        {
            // The token is matched ignoring case, and several series names share one PlatformType,
            // as the three Solaris entries do. An unknown token throws NotSupportedException,
            // which ParseAsync's general catch turns into a logged, skipped line.
            switch (systemType.ToUpperInvariant())
            {
                case "2200_SERIES":
                    return PlatformType.Unisys2200;
                case "A_SERIES":
                    return PlatformType.ASeries;
                case "AMAZON_AWS":
                    return PlatformType.Amazon;
                case "AZURE":
                    return PlatformType.Azure;
                case "LINUX_SERIES":
                    return PlatformType.Linux;
                case "WINDOWS_SERIES":
                    return PlatformType.Windows;
                case "SOLARIS2_SERIES":
                    return PlatformType.Solaris;
                case "SOLARIS_INTEL_SERIES":
                    return PlatformType.Solaris;
                case "SOLARIS_FUJITSU_SERIES":
                    return PlatformType.Solaris;
                case "AIX_SERIES":
                    return PlatformType.Aix;
                case "HPUX_SERIES":
                    return PlatformType.Hpux;
                case "VMWARE_SERIES":
                    return PlatformType.VMWare;
                case "ALL_SERIES":
                    return PlatformType.All;
                default:
                    _logger.LogDebug($"Platform '{systemType}' is not supported.");
                    throw new NotSupportedException($"Platform '{systemType}' is not supported.");
            }
        }
        #endregion
    }
}
