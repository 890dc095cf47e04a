/*
 * OpenPaymentView completes at once with true and does not use its URL.
 */
namespace Flex.Apps.Managers
{
    internal sealed class Payment
	{
		internal static Task<bool> OpenPaymentView(string url)
		{
			return Task.FromResult(true);
		}
	}
}
