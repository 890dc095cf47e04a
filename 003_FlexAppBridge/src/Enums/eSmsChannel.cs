/*
 * Byte-backed channel codes that run contiguously from 0 to 16, then jump to 33, 65 and 66, so
 * stored bytes must equal these exact values.
 */
namespace Flex.AppBridge.Enums;

public enum eSmsChannel : byte
{
    None = 0,
    Saldo = 1,
    Done = 2,
    Code = 3,
    Default = 4,

    BookReminder = 5,
    BookStart = 6,
    OrderPay = 7,
    OrderSubscription = 8,
    OrderRecurring = 9,
    OrderRefund = 10,
    Test = 11,
    MobileWash = 12,
    Manufacturing = 13,
    Domestic = 14,
    ScannerReminderAction = 15,
    ScannerFinishAction = 16,

    Swift = 33,
    
    Recived = 65,
    
    FlexSMS = 66
}
