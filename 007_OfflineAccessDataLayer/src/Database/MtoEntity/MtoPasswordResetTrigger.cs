/*
 * Password reset triggers, one bit each, so they combine: 2 | 128 = 130 means five minutes after
 * being revealed or thirty days after the last change.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    using System;

    [Flags]
    public enum MtoPasswordResetTrigger
    {
        ResetTrigger1MinutesAfterRevealed = 1,
        ResetTrigger5MinutesAfterRevealed = 2,
        ResetTrigger10MinutesAfterRevealed = 4,
        ResetTrigger30MinutesAfterRevealed = 8,
        ResetTrigger60MinutesAfterRevealed = 16,
        ResetTrigger7DayAfterLastChanged = 32,
        ResetTrigger14DayAfterLastChanged = 64,
        ResetTrigger30DayAfterLastChanged = 128,
        ResetTrigger90DayAfterLastChanged = 256,
        ResetTriggerExpired = 512
    }
}
