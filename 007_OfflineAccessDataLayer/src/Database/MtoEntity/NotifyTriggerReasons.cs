/*
 * Reasons a notification trigger fires, one power of two each from 1 to 16384, so reasons combine
 * with |: new, edit and delete together give 1 | 2 | 4 = 7.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    using System;

    [Flags]
    public enum NotifyTriggerReasons
    {
        TriggerNew = 1,
        TriggerEdit = 2,
        TriggerDelete = 4,
        TriggerRightChange = 8,
        TriggerUse = 16,
        TriggerPasswordShow = 32,
        TriggerPasswordExpires = 64,
        TriggerPasswordExpired = 128,
        TriggerSystemError = 256,
        TriggerSealRequest = 512,
        TriggerSealEdit = 1024,
        TriggerSealReaction = 2048,
        TriggerRightRequest = 4096,
        TriggerSealBreak = 8192,
        TriggerSealRelease = 16384
    }
}
