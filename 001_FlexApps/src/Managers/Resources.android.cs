/*
 * Loads a bundled PNG named after the lower-cased enum member, for example member MyImage reads
 * "myimage.png". It returns the file's bytes, or an empty array when no such package file exists.
 */
namespace Flex.Apps.Managers
{
	internal class Resources
	{
		public static async Task<byte[]> GetImage(Enums.ImageResource image)
		{
			var fileName = $"{image.ToString().ToLower()}.png";
			if (await FileSystem.AppPackageFileExistsAsync(fileName))
			{
                using var stream = await FileSystem.OpenAppPackageFileAsync(fileName);
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }

			return Array.Empty<byte>();
		}
	}
}
