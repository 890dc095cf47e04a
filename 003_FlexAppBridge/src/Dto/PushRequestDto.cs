/*
 * Describes one push send request, with Type choosing an eSmsChannel; here TabId is a byte, unlike
 * the string in TestMessageDto.
 */
using Flex.AppBridge.Enums;

namespace Flex.AppBridge.Dto;

public class PushRequestDto
{
    public string? Title { get; set; }
    public string? Body { get; set; }
    public byte TabId { get; set; }
    public string? Tag { get; set; }
    public eSmsChannel Type { get; set; }
    public bool IsProduction { get; set; }
    public bool SendTestToRandomDevices { get; set; }
    public int AppVersion { get; set; }
}
