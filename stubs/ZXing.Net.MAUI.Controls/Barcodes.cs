// Stand-in for ZXing.Net.MAUI.Controls, whose camera and drawing need a device. The generator
// view encodes its value and the camera view decodes the frames the device gives it; both hand
// the work to the served ZXing.Net package.
using ZXing.Common;
using ZXing.Net.Maui;

namespace ZXing.Net.Maui
{
	[Flags]
	public enum BarcodeFormat
	{
		QrCode = 256
	}

	public static class BarcodeFormats
	{
		public const BarcodeFormat All = (BarcodeFormat)~0;
	}

	public enum CameraLocation
	{
		Rear,
		Front
	}

	public record BarcodeReaderOptions
	{
		public BarcodeFormat Formats { get; init; } = BarcodeFormats.All;
		public bool AutoRotate { get; init; }
		public bool Multiple { get; init; }
	}

	public record BarcodeResult(string Value, ZXing.BarcodeFormat Format)
	{
		public override string ToString() => $"{Format}: {Value}";
	}

	public class BarcodeDetectionEventArgs : EventArgs
	{
		public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

		public BarcodeResult[] Results { get; }
	}
}

namespace ZXing.Net.Maui.Controls
{
	public static class AppHostBuilderExtensions
	{
		// The stand-in views draw nothing on a screen, so there are no platform handlers to register.
		public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
	}

	public class BarcodeGeneratorView : View
	{
		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(BarcodeGeneratorView),
			propertyChanged: (bindable, _, _) => ((BarcodeGeneratorView)bindable).Encode());

		public string? Value
		{
			get => (string?)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public BarcodeFormat Format { get; set; } = BarcodeFormat.QrCode;

		public int BarcodeMargin
		{
			get => _barcodeMargin;
			set
			{
				_barcodeMargin = value;
				Encode();
			}
		}

		int _barcodeMargin;

		/// <summary>The code as drawn: one cell a module, margin included; null when there is no value.</summary>
		public BitMatrix? Matrix { get; private set; }

		void Encode()
		{
			var writer = new BarcodeWriterGeneric { Format = ZXing.BarcodeFormat.QR_CODE, Options = new EncodingOptions { Margin = BarcodeMargin } };
			Matrix = string.IsNullOrEmpty(Value) ? null : writer.Encode(Value);
		}
	}

	public class CameraBarcodeReaderView : View
	{
		public BarcodeReaderOptions Options { get; set; } = new();
		public CameraLocation CameraLocation { get; set; }
		public bool IsTorchOn { get; set; }
		public bool IsDetecting { get; set; } = true;

		public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

		/// <summary>A camera frame, one grey byte a pixel: the codes found in it are reported.</summary>
		public void OnFrame(byte[] luminance, int width, int height)
		{
			var reader = new BarcodeReaderGeneric
			{
				AutoRotate = Options.AutoRotate,
				Options = new DecodingOptions { PossibleFormats = Options.Formats == BarcodeFormats.All ? null : [ZXing.BarcodeFormat.QR_CODE] }
			};
			var source = new RGBLuminanceSource(luminance, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
			var results = (Options.Multiple ? reader.DecodeMultiple(source) : [reader.Decode(source)])?.Where(r => r != null).ToArray() ?? [];
			if (IsDetecting && results.Length > 0)
			{
				BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(results.Select(r => new BarcodeResult(r.Text, r.BarcodeFormat)).ToArray()));
			}
		}
	}
}
