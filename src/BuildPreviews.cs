/*
 * Renders one named cell from a cell library file to a 600 by 600 WPF image for preview.
 * BuildPreview checks the library path and cell name, attaches the library to the MicroStation
 * session and creates the cell at the origin. It then fills the cell's fields through
 * FieldSetters.InsertFieldData, draws it to an enhanced metafile and converts that through a BMP
 * stream. Any failure is logged and gives null.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace PlaceBlockGroup
{
	public class BuildPreviews
	{
		private string CellLibrary { get; set; }
		private string CellName { get; set; }

		private int PreviewHeight { get; set; }
		private int PreviewWidth { get; set; }

		private string Field { get; set; }

		public BuildPreviews(string cellLibrary, string cellName, string field)
		{
			CellLibrary = cellLibrary;
			CellName = cellName;
			Field = field;
			PreviewHeight = 600;
			PreviewWidth = 600;
		}

		private Metafile GetMetafileFromCell(Bentley.Interop.MicroStationDGN.CellElement cellElement)
		{
			try
			{
				// The true flag hands the metafile handle to the Metafile object, which deletes it
				// when disposed.
				return new Metafile(new IntPtr(cellElement.DrawToEnhancedMetafile(PreviewWidth, PreviewHeight, false)), true);
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}
			return null;
		}

		public BitmapImage BuildPreview()
		{
			try
			{
				if (string.IsNullOrEmpty(CellLibrary) || string.IsNullOrWhiteSpace(CellLibrary)) return null;
				if (string.IsNullOrEmpty(CellName) || string.IsNullOrWhiteSpace(CellName)) return null;
				if (!File.Exists(CellLibrary)) return null;

				// The attach changes the session's cell library and is not undone here.
				Program.microstation.AttachCellLibrary(CellLibrary, Bentley.Interop.MicroStationDGN.MsdConversionMode.msdConversionModePrompt);

				// The cell is not added to any model; it exists only to be drawn.
				var cellElement = Program.microstation.CreateCellElement3(CellName, Program.microstation.Point3dZero(), true);
				cellElement = FieldSetters.InsertFieldData(cellElement, Field);

				// A null metafile from a failed draw throws inside GetBmpImage and is logged here,
				// returning null. The metafile frees its handle once the image is read.
				using (var metafile = GetMetafileFromCell(cellElement))
					return GetBmpImage(metafile);
				
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}
			return null;
		}

		public BitmapImage GetBmpImage(Metafile metafile)
		{
			MemoryStream memoryStream = new MemoryStream();
			metafile.Save(memoryStream, ImageFormat.Bmp);

			BitmapImage image = new BitmapImage();

			image.BeginInit();
			// OnLoad decodes the whole image at EndInit, so the result does not depend on the
			// stream or the metafile afterward.
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = memoryStream;
			image.EndInit();

			return image;
		}
		
	}
}
