// Guids.cs
// MUST match guids.h
using System;

namespace Intel.Cpp
{
    static class GuidList
    {
        /// <summary>
        /// The package GUID is kept as a const string, which can serve as an attribute argument;
        /// the command-set GUIDs are parsed once when the type initializes.
        /// </summary>
        public const string guidEldaZoPkgString = "8e5a44da-6b19-4803-8018-716c51016b52";
        public static readonly Guid guidEldaZoCmdSet_PE = new Guid("3115153A-4E1A-431E-BF96-EB373873F76F");
        public static readonly Guid guidEldaZoGAPCmdSet_PE = new Guid("D93FD2C0-D472-4458-A4D9-C54B69950F54");
        public static readonly Guid guidEldaZoConvFileCmdSet_PE = new Guid("A8C86453-92E9-4B2E-BA57-8EDF8A1C9965");
    };
}
