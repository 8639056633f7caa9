/*
 * Turns a stored advice entity into the matching model advice subtype, chosen by the entity's Code
 * and not by its runtime type. GetDestination picks or creates the concrete object and copies the
 * values specific to that code. For workload kinds it then calls SetWorkloadAdviceFields for the
 * shared fractions and disks. Convert finishes by setting Status and ProblemStep, which every kind
 * shares. Nullable numeric columns become 0 in the model, and null disk or device lists become
 * empty lists. Only the entity-to-model direction is implemented.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Entities.Results.Workload;
using Advice = Predictor.Models.Results.Workload.Advice;
using AdviceEntity = Entities.Results.Workload.Advice;

public class AdviceConverter : ITypeConverter<AdviceEntity, Advice.BaseAdvice> {
    private readonly IMapper _mapper;

    public AdviceConverter(IMapper mapper) {
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public Advice.BaseAdvice Convert(AdviceEntity source, Advice.BaseAdvice destination, ResolutionContext context) {
        if (source is null)
            return null;

        // Status and ProblemStep are set after the subtype is resolved. This way every kind gets
        // them, including capacity-exceeded advice, which does not call SetWorkloadAdviceFields.
        var advice = GetDestination(source, destination);
        advice.Status = source.Status;
        advice.ProblemStep = source.ProblemStep;
        return advice;
    }

    private Advice.BaseAdvice GetDestination(AdviceEntity source, Advice.BaseAdvice destination) {
        // This only records whether a destination was passed. It stays true even when the
        // destination is of another subtype and a fresh object is created below, and it then
        // selects mapping into that object's collections.
        var existing = destination is not null;

        switch (source.Code) {
            case Advice.AdviceCode.CpuService: {
                // A destination of a different advice subtype fails the as-cast, so a new object
                // of the right subtype is returned and the passed destination is left untouched.
                var advice = destination as Advice.CpuServiceAdvice ?? new Advice.CpuServiceAdvice();
                // Null columns become zero, so a missing CpuService value reads as 0m in the model
                // and not as null.
                advice.CpuService = source.CpuService ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.CpuQueuing: {
                var advice = destination as Advice.CpuQueuingAdvice ?? new Advice.CpuQueuingAdvice();
                advice.CpuDelay = source.CpuDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.IoService: {
                var advice = destination as Advice.IoServiceAdvice ?? new Advice.IoServiceAdvice();
                advice.IoService = source.IoService ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.IoQueuing: {
                var advice = destination as Advice.IoQueuingAdvice ?? new Advice.IoQueuingAdvice();
                advice.IoDelay = source.IoDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.CapacityExceeded: {
                var advice = destination as Advice.CapacityExceededAdvice ?? new Advice.CapacityExceededAdvice();
                // Capacity-exceeded advice carries devices but no fractions or disks. With a
                // destination, devices are mapped into its current list; otherwise a new list is
                // built, and a null result becomes an empty list.
                advice.Devices = (existing
                    ? _mapper.Map<ICollection<AdviceDevice>, IList<Advice.Device>>(source.Devices, advice.Devices)
                    : _mapper.Map<List<Advice.Device>>(source.Devices)) ?? new List<Advice.Device>();
                return advice;
            }
            case Advice.AdviceCode.VMwareVMCpuQueuing: {
                var advice = destination as Advice.VmWareVmCpuQueuingAdvice ?? new Advice.VmWareVmCpuQueuingAdvice();
                advice.CpuDelay = source.CpuDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.VMwareHostCpuQueuing: {
                var advice = destination as Advice.VmWareHostCpuQueuingAdvice ?? new Advice.VmWareHostCpuQueuingAdvice();
                advice.CpuDelay = source.CpuDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.VMwareVMContention: {
                var advice = destination as Advice.VmWareContentionAdvice ?? new Advice.VmWareContentionAdvice();
                advice.CpuDelay = source.CpuDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.VMwareIoQueuing: {
                var advice = destination as Advice.VmWareIoQueuingAdvice ?? new Advice.VmWareIoQueuingAdvice();
                advice.IoDelay = source.IoDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                // VMware I/O queuing gets both disks and devices. Devices are mapped one by one
                // into a new list even when a destination exists, so its previous device list is
                // replaced rather than updated.
                advice.Devices = source.Devices?.Select(x => _mapper.Map<Advice.VmWareDevice>(x)).ToList() ?? new List<Advice.VmWareDevice>();
                return advice;
            }
            case Advice.AdviceCode.AWSCpuQueuing: {
                var advice = destination as Advice.AwsCpuQueuingAdvice ?? new Advice.AwsCpuQueuingAdvice();
                advice.CpuDelay = source.CpuDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.AWSIoBandwidthLimit: {
                var advice = destination as Advice.AwsIoBandwidthLimitAdvice ?? new Advice.AwsIoBandwidthLimitAdvice();
                advice.IoDelay = source.IoDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.AzureCpuQueuing: {
                var advice = destination as Advice.AzureCpuQueuingAdvice ?? new Advice.AzureCpuQueuingAdvice();
                advice.CpuDelay = source.CpuDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            case Advice.AdviceCode.AzureIoBandwidthLimit: {
                var advice = destination as Advice.AzureIoBandwidthLimitAdvice ?? new Advice.AzureIoBandwidthLimitAdvice();
                advice.IoDelay = source.IoDelay ?? 0m;
                SetWorkloadAdviceFields(advice, source, existing);
                return advice;
            }
            default:
                // An unknown code throws NotSupportedException, so every new AdviceCode needs its
                // own case here.
                throw new NotSupportedException($"Unsupported advice code type '{source.Code}'.");
        }
    }

    /// <summary>
    /// Fills the fields shared by workload advice. For example, a null CpuFraction becomes 0m,
    /// while an IoFraction of 0.25 stays 0.25. When existing is true, disks are mapped into the
    /// advice's current Disks collection; otherwise a new list is built. A null mapping result is
    /// replaced by an empty list.
    /// </summary>
    private void SetWorkloadAdviceFields(Advice.WorkloadAdvice advice, AdviceEntity source, bool existing) {
        advice.CpuFraction = source.CpuFraction ?? 0m;
        advice.IoFraction = source.IoFraction ?? 0m;

        advice.Disks = (existing
            ? _mapper.Map<ICollection<AdviceDisk>, IList<Advice.Disk>>(source.Disks, advice.Disks)
            : _mapper.Map<List<Advice.Disk>>(source.Disks)) ?? new List<Advice.Disk>();
    }
}
