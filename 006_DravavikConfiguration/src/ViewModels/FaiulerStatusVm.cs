/*
 * Pairs a device name with a failure reason as two plain settable strings.
 */
namespace Dravavik.Configuration.ViewModels { 
    public class FaiulerStatusVm 
    { 
        public string DeviceName { get; set; } 
        public string FailureReason { get; set; } 
    } 
}
