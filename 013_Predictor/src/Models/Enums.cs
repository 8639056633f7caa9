using Core.Serialization;
using Newtonsoft.Json;

namespace Predictor.Models {
    /// <summary>
    /// Types of system events.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EventType {
        /// <summary>
        /// Initial event type of all prediction steps/intervals. All systems start as an empty event then become populated with events of different types as the user
        /// makes alterations to the various prediction steps.
        /// </summary>
        Growth,
        /// <summary>
        /// Changes the CPU of a given system.
        /// </summary>
        ChangeCpu,
        /// <summary>
        /// Removes workloads from all systems/partitions.
        /// </summary>
        RemoveWorkload,
        /// <summary>
        /// Moves a workload from one physical system to another.
        /// </summary>
        MoveWorkload,
        /// <summary>
        /// Splits up a workload found on a system based on the percentage rates passed in.
        /// </summary>
        SplitWorkload,
        /// <summary>
        /// Changes the IO controllers of a given system.
        /// </summary>
        ChangeController,
        /// <summary>
        /// Removes a specific IO controller from a given system.
        /// </summary>
        RemoveController,
        /// <summary>
        /// Changes the disks of a given system.
        /// </summary>
        ChangeDisk,
        /// <summary>
        /// Removes a specific disk from a given system.
        /// </summary>
        RemoveDisk,
        /// <summary>
        /// Removes a physical system or cloud instance from the prediction.
        /// </summary>
        RemoveSystem,
        /// <summary>
        /// Duplicates a physical or cloud system.
        /// </summary>
        CopySystem,
        /// <summary>
        /// Adds a physical system or cloud system to the prediction.
        /// </summary>
        AddSystem,
        /// <summary>
        /// Add a virtual machine to a given system.
        /// </summary>
        AddVm,
        /// <summary>
        /// Changes the virtual machine settings. CPU and memory.
        /// </summary>
        ChangeVmSettings,
        /// <summary>
        /// Moves a virtual machine from one host system to another host system. Only matching virtual machine platform types are allowed to be moved.
        /// </summary>
        MoveVm
    }

    /// <summary>
    /// This unqualified converter is not the Newtonsoft.Json.Converters one named in full on
    /// EventType, so the two may not write values alike.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ActivityLevel { None, Low, Medium, High}

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum WorkloadAttributeType { Process, Transaction, Interactive, Batch }

    namespace Hardware
    {
        /// <summary>
        /// There is no converter, so disks are written as numbers. Rotational is 0 and SolidState
        /// is 1, and changing a value changes stored data.
        /// </summary>
        public enum DiskType { Rotational = 0, SolidState = 1 }

        /// <summary>
        /// PlatformType has no converter and is written as a number. All is 0, so an unset
        /// PlatformType field reads as All.
        /// </summary>
        public enum PlatformType
        {
            All = 0, Linux = 1, Windows = 2, Solaris = 3, Hpux = 4, VMWare = 5, Aix = 6, ASeries = 7, Unisys2200 = 8, Amazon = 9, Azure = 10,
            UnknownIntel32 = 11, UnknownIntel64 = 12, UnknownGenericX86 = 13, UnknownAmd64 = 14, UnknownSparc64 = 15
        }
    }

    namespace Results
    {
        namespace Workload
        {
            /// <summary>
            /// Cpu and Io take their JSON names from EnumMember, provided the converter honours it.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public enum BreakdownType { 
                [System.Runtime.Serialization.EnumMember(Value = "CPU")] Cpu,
                [System.Runtime.Serialization.EnumMember(Value = "IO")] Io
            }

            /// <summary>
            /// The explicit values fix the numeric form: Disk is 0 and Controller is 1.
            /// </summary>
            public enum ResourceType { Disk = 0, Controller = 1 }

            namespace Advice
            {
                [JsonConverter(typeof(StringEnumConverter))]
                public enum AdviceCode
                {
                    CpuService,
                    CpuQueuing,
                    IoService,
                    IoQueuing,
                    CapacityExceeded,
                    VMwareVMCpuQueuing,
                    VMwareHostCpuQueuing,
                    VMwareVMContention,
                    VMwareIoQueuing,
                    AWSCpuQueuing,
                    AWSIoBandwidthLimit,
                    AzureCpuQueuing,
                    AzureIoBandwidthLimit,
                    UnsupportedPlatform
                }

                /// <summary>
                /// The explicit values run 0 to 2 from Good to Bad, but the converter still writes
                /// the names.
                /// </summary>
                [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
                public enum IssueStatus
                {
                    Good = 0,
                    Warning = 1,
                    Bad = 2,
                }
            }
        }

        /// <summary>
        /// Members are listed from Fine to Error, giving ordinals 0 to 4.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum NoteSeverity
        {
            Fine,
            Debug,
            Info,
            Warning,
            Error
        }
    }

    namespace Calendar
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum GrowthType
        {
            /// <summary>
            /// PerStepCompound is set to 0, so a default GrowthType is compound. PerStepSimple is
            /// 1.
            /// </summary>
            PerStepCompound = 0,
            PerStepSimple
        }
    }
}
