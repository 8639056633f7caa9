/*
 * Checks the instance definition input model as the API reads it. Newtonsoft turns the JSON into
 * the concrete model for the body's Platform, defaults fill the fields left out, and
 * DataAnnotations validation reports range and rule failures by member name.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Models.Hardware;
using Xunit;

namespace PredictorApi.Tests;

public class EditInputValidationTests
{
    private static (EditInstanceDefinitionInputViewModel Input, List<ValidationResult> Errors) ReadAndValidate(string json)
    {
        var input = JsonConvert.DeserializeObject<EditInstanceDefinitionInputViewModel>(json);
        var errors = new List<ValidationResult>();
        // validateAllProperties makes the validator check every attribute, such as ranges, and not
        // only Required. Failures are collected in the errors list instead of being thrown.
        Validator.TryValidateObject(input, new ValidationContext(input), errors, validateAllProperties: true);
        return (input, errors);
    }

    [Fact]
    public void InstanceInputTakesItsPlatformFromTheBodyAndDefaultsSpeedupFactors()
    {
        var (input, errors) = ReadAndValidate(
            "{\"Platform\":\"Amazon\",\"Name\":\"m5.large\",\"VCpus\":2,\"TransferRate\":600,\"RelativePerformance\":0.9,\"Memory\":8}");

        Assert.Empty(errors);
        // The base type is requested, yet the Amazon platform yields the EC2 input model.
        Assert.Equal(PlatformType.Amazon, Assert.IsType<EditEc2InstanceDefinitionInputViewModel>(input).Platform);
        // SpeedupFactors and ThreadsPerCore are absent from the JSON, so these values are the
        // model's defaults.
        Assert.Equal(new[] { 1.0m, 1.2m }, input.SpeedupFactors);
        Assert.Equal(2, input.ThreadsPerCore);
    }

    [Fact]
    public void InstanceInputOutOfRangeOrWithoutPlatformIsRefused()
    {
        var (_, rangeErrors) = ReadAndValidate(
            "{\"Platform\":\"Azure\",\"Name\":\"d2\",\"VCpus\":0,\"TransferRate\":400,\"RelativePerformance\":1,\"Memory\":8}");
        var (_, ruleErrors) = ReadAndValidate(
            "{\"Platform\":\"Azure\",\"Name\":\"d2\",\"VCpus\":2,\"TransferRate\":400,\"RelativePerformance\":0,\"Memory\":8}");

        Assert.Contains(rangeErrors, x => x.MemberNames.Contains(nameof(EditInstanceDefinitionInputViewModel.VCpus)));
        Assert.Contains(ruleErrors, x => x.MemberNames.Contains(nameof(EditInstanceDefinitionInputViewModel.RelativePerformance)));
        // Without a Platform the concrete type can't be chosen, so reading fails before any
        // validation runs.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<EditInstanceDefinitionInputViewModel>("{\"Name\":\"x\"}"));
    }
}
