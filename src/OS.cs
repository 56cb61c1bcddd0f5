using System.Runtime.InteropServices;

namespace QuaraNo.Common.IO
{
    /// <summary>
    /// Which system the code runs on.
    /// </summary>
    public static class OS
    {
        public enum RunningOS
        {
            Other,
            iOS
        }

        public static RunningOS Current { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Create("IOS")) ? RunningOS.iOS : RunningOS.Other;
    }
}
