/*
 * Stand-in for the data-store library: the record types that stubs/sample.ads holds.
 */
using System.Collections.Generic;
using BelneLia.Adb.CsLayer;

namespace BelneLia.Adb.DataModel
{
    public class AdbComponent : AdbBaseRecord
    {
        [AdbFieldIdent("2266d123-8c0a-477c-b344-d4ef769395a6")]
        public string ID;
    }

    public class AdbStream : AdbBaseRecord
    {
        [AdbFieldIdent("fd0d50f8-b472-40f4-996c-37f66d22f3b9")]
        public double MassFlow;
    }

    public class AdbBlock : AdbBaseRecord
    {
        [AdbFieldIdent("00c7e134-5814-4b34-99d2-6a0601eb93fc")]
        public string Description;
    }

    public class AdbFlowsheet : AdbBlock
    {
        [AdbFieldIdent("bb5554c7-915a-4924-b688-7d61ea287941")]
        public double Temperature;
        [AdbFieldIdent("7ff6e314-1e1b-401b-b875-9f9d5a02ae9e")]
        public double? Pressure;
        [AdbFieldIdent("7c7c44f6-57f1-4a75-b05c-0e682e70a99f")]
        public int Stages;
        [AdbFieldIdent("3163b37c-dd29-454a-ad8d-b748285000d3")]
        public int? Trays;
        [AdbFieldIdent("ea9de9c5-7517-4423-89c9-8fe251f153ab")]
        public bool Converged;
        [AdbFieldIdent("2b8a23b4-fea0-45a3-bbaf-6e516cffb7fa")]
        public bool? Active;
        [AdbFieldIdent("74c66e90-96f6-4c83-9a45-93cc17afdb61")]
        public AdbStream Feed;
        [AdbFieldIdent("84e041c6-a426-486f-9b35-25f037718ddb")]
        public AdbStream Product;
        [AdbFieldIdent("0884479e-fad0-4aae-b819-5567bae539e6")]
        public AdbPropertyHolder Properties;
        [AdbFieldIdent("96128e0c-9089-40b4-9376-8ebdc9186ac0")]
        public AdbIOReal Duty;
        [AdbFieldIdent("fe407181-5adf-451a-98f6-6e5264646702")]
        public Dictionary<string, AdbComponent> Components;
    }
}
