/*
 * Renders HTML supplied by a subclass through GetHtml in an off-screen WebView2, then captures it
 * once as a PNG bitmap. Pixels whose RGB matches ChromaKey are made fully transparent, and
 * DrawAsync paints the cached bitmap at Left and Top. Width and Height must be set before
 * InitializeAsync, which sizes the view and so the capture. DrawAsync relies on InitializeAsync
 * having finished, since only it assigns the bitmap. Dispose releases the bitmap and the WebView.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Elsa.Configuration;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace Elsa.Forms.OverlayForm
{
	public abstract class WebViewCaptureDrawable : IDrawable, IDisposable
	{
		private Bitmap? _bitmap;
		private bool _isNavigated = false;

		private int _left;
		private int _top;
		private int _width;
		private int _height;
		private string _htmlColor = string.Empty;
		private string _message = string.Empty;
		/// <summary>
		/// Default key is pure green (R 0, G 255, B 0).
		/// </summary>
		private Color _chromaKey = Color.FromArgb(0, 0, 255, 0);

		public int Left { get => _left; set => _left = value; }
		public int Top { get => _top; set => _top = value; }
		public int Width { get => _width; set => _width = value; }
		public int Height { get => _height; set => _height = value; }
		public string HtmlColor { get => _htmlColor; set => _htmlColor = value; }
		public string Message { get => _message; set => _message = value; }
		public Color ChromaKey { get => _chromaKey; set => _chromaKey = value; }

		private WebView2? _webView;
		public WebView2? WebView { get => _webView; protected set => _webView = value; }

		public void Dispose()
		{
			_bitmap?.Dispose();
			WebView?.Dispose();
		}

		public Ulid Id { get; private set; }
		public async Task InitializeAsync()
		{
			// A fresh Id and a cleared flag on every call, so re-initializing waits for a new
			// navigation.
			Id = Ulid.NewUlid();
			_isNavigated = false;
			WebView = new WebView2();

			// CoreWebView2 is only usable after this await, so the settings below must follow it.
			await WebView.EnsureCoreWebView2Async(null);

			WebView.CoreWebView2.Settings.AreDevToolsEnabled = FeatureConfiguration.IsDevMode;
			WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
			// Parked far off-screen; only the size matters for the captured image.
			WebView.Location = new Point(-10000, -10000);
			WebView.Size = new Size(Width, Height);

			string html = GetHtml();
			WebView.CoreWebView2.NavigateToString(html);
			WebView.NavigationCompleted += WebView_NavigationCompleted;

			// Yields roughly every millisecond until the NavigationCompleted handler sets the
			// flag.
			while (!_isNavigated)
				await Task.Delay(1);

			using var memoryStream = new System.IO.MemoryStream();
			await WebView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, memoryStream);
			// Rewind so the Bitmap reads the PNG from its first byte.
			memoryStream.Position = 0;

			_bitmap = new Bitmap(memoryStream);

			// Passed by ref so the method can swap _bitmap for a converted 32bpp ARGB copy.
			ConvertStructToNonBlendingAlphaPixelFormat(ref _bitmap);
		}

		private void ConvertStructToNonBlendingAlphaPixelFormat(ref Bitmap? bitmap)
		{
			if (bitmap == null)
				return;

			if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
			{
				// Redraws into an ARGB bitmap and disposes the original; the ref parameter makes
				// the caller's field point at the copy.
				Bitmap tempBmp = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				using (Graphics g = Graphics.FromImage(tempBmp))
				{
					g.DrawImage(bitmap, 0, 0);
				}
				bitmap.Dispose();
				bitmap = tempBmp;
			}

			System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(
				new Rectangle(0, 0, bitmap.Width, bitmap.Height),
				System.Drawing.Imaging.ImageLockMode.ReadWrite,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			try
			{
				// Format32bppArgb lays each pixel out in memory as B, G, R, A, so byte offset +3
				// is alpha.
				int bytesPerPixel = 4;
				int heightInPixels = bmpData.Height;
				int widthInBytes = bmpData.Width * bytesPerPixel;
				byte[] pixels = new byte[bmpData.Stride * heightInPixels];

				System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, pixels, 0, pixels.Length);

				// Each row touches only its own slice of the array, so rows run in parallel
				// without locking. Example: stride 400, pixel x=3 y=2 gives offset 812 with alpha
				// at 815.
				System.Threading.Tasks.Parallel.For(0, heightInPixels, y =>
				{
					int row = y * bmpData.Stride;
					for (int i = 0; i < widthInBytes; i += bytesPerPixel)
					{
						if (IsChromaKeyPixel(pixels, row + i))
						{
							pixels[row + i + 3] = 0; // Set alpha to 0
						}
					}
				});

				// Changes live only in the managed copy until written back here, before unlocking.
				System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bmpData.Scan0, pixels.Length);
			}
			finally
			{
				// Unlocks even if a copy throws, so the bitmap is not left locked.
				bitmap.UnlockBits(bmpData);
			}
		}

		/// <summary>
		/// Compares the three bytes from i with B, G and R; the key's alpha plays no part.
		/// </summary>
		private bool IsChromaKeyPixel(byte[] pixels, int i)
		{
			return pixels[i] == ChromaKey.B && pixels[i + 1] == ChromaKey.G && pixels[i + 2] == ChromaKey.R;
		}

		/// <summary>
		/// Returns the complete page loaded through NavigateToString.
		/// </summary>
		protected abstract string GetHtml();

		void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			_isNavigated = true;
		}

		public Task DrawAsync(Graphics graphics)
		{
			// Draws unscaled at Left and Top and completes synchronously.
			graphics.DrawImage(_bitmap, Left, Top);
			return Task.CompletedTask;
		}
	}
}
