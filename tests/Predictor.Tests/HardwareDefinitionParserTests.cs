/*
 * Checks the hardware catalogue parser against the catalogue file copied next to the test assembly
 * and against small inline texts. The tests cover which definition kinds and values come out,
 * which lines are dropped, and how the revision callback sees the header's revision and can stop
 * the parse by throwing.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Predictor.Models.Hardware;
using Predictor.Services.Parsers;
using Xunit;

namespace Predictor.Tests;

public class HardwareDefinitionParserTests
{
    /// <summary>
    /// One parser, built with a logger factory that discards output, serves every test in the
    /// class.
    /// </summary>
    private static readonly TqTqmParser Parser = new(NullLoggerFactory.Instance);

    [Fact]
    public async Task ShippedCatalogueParsesIntoEveryKind()
    {
        var contents = await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "tq.tqm"));
        DefinitionFileVersion seen = null;

        // The callback receives the revision read from the catalogue's header, and the test
        // captures it so it can assert on it.
        var file = await Parser.ParseAsync(contents, version => seen = version);

        Assert.Equal(13, seen.VersionNumber);
        var cpu = Assert.Single(file.Definitions.OfType<CpuDefinition>(), x => x.Name == "Generic Xeon 2.4");
        Assert.Equal(16, cpu.TotalCores);
        Assert.Equal(new[] { 1.0m, 1.3m }, cpu.SpeedupFactors);
        Assert.Equal(3, file.Definitions.OfType<CpuDefinition>().Count());
        Assert.Equal(2, file.Definitions.OfType<ControllerDefinition>().Count());
        var disks = file.Definitions.OfType<DiskDefinition>().ToList();
        Assert.Equal(10000m, Assert.Single(disks, x => x.Type == DiskType.Rotational).Rpm);
        Assert.Equal(0.1m, Assert.Single(disks, x => x.Type == DiskType.SolidState).Overhead);
        var instance = Assert.Single(file.Definitions.OfType<InstanceDefinition>(), x => x.Platform == PlatformType.Amazon);
        Assert.Equal(8m, instance.Memory);
        Assert.True(instance.IsCurrent);
    }

    [Fact]
    public async Task OlderRevisionsUseTheShortInstanceLayoutAndBadLinesAreDropped()
    {
        // Of the four lines after the header, only the INSTANCE line is expected to yield a
        // definition. The others are dropped without failing the parse.
        const string contents = "MideNo_released_equipment_definitions revision 12 09:00:00 2025/01/15\n" +
                                "; checkSum\nCPU ALL_SERIES skipped 1 1 1 1000 1.0 1.0\n" +
                                "INSTANCE AZURE small 2 0.5 300\n" +
                                "CONTROLLER MAINFRAME_SERIES unknown 0.1 100\n";

        var file = await Parser.ParseAsync(contents);

        var instance = Assert.IsType<InstanceDefinition>(Assert.Single(file.Definitions));
        // Under revision 12 the instance line is read in the short layout, so 0.5 lands in
        // RelativePerformance and 300 in TransferRate.
        Assert.Equal(0.5m, instance.RelativePerformance);
        Assert.Equal(300m, instance.TransferRate);
    }

    [Fact]
    public async Task RevisionCheckThatThrowsStopsTheParse()
    {
        // An exception thrown by the revision callback is expected to reach the caller unwrapped,
        // so no file is returned.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Parser.ParseAsync(
            "MideNo_released_equipment_definitions revision 11 09:00:00 2024/01/15\n",
            _ => throw new InvalidOperationException("older")));
    }
}
