/*
 * Scope protocol: starts capture for a drive with a trigger mode and channel count, stops it, and
 * signals both events.
 */
using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IScopeProtocol : IProtocol
    {
        event EventHandler ScopeCaptureStarted;
        event EventHandler ScopeCaptureStopped;

        void Start(ISimpleDriveInfo5 drive, TriggerModeEnum triggerMode, int channelCount);
        void Stop();
        bool ScopeCapturing { get; }
    }
}
