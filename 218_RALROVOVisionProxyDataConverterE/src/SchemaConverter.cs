/*
 * Converts proxy schema XML into SCADA page XML and turns the referenced bitmaps and metafiles
 * into PNG files. SchemaConverter keeps the shared trackers and paths, reads a Schema and builds a
 * Page with the same GUID, then walks the schema's gadgets with SchemaConverterVisitor, which
 * fills the page. ConvertBitmap renders, masks or crops each image and returns the file name the
 * page should refer to. If InitProjectsSchemasImagesList has been called first, it also records
 * every produced name per project and schema. NameGuidTracker resolves names to GUIDs, keyed per
 * project, and station names to station ids.
 */
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.VisitorPattern;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack;
using RALROVO.SCADA.Modules.Schemas.Implementation;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Utils.Linq;
using RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using Imaging = System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace RALROVO.Vision.Proxy.DataConverter.Engine{
	/// <summary>
	/// Delegate for button generator (generates new types of buttons which are not implemented - eq. reset runtime counter).
	/// </summary>
	public delegate void ButtonGeneratorDelegate(DPActionProperty actionProperty, Container buttonContainer, SchemaAction schemaAction, ButtonStyle style, SchemaGadget rcGadget);

	/// <summary>
	/// Holds the settings and trackers given at construction and passes them unchanged to a new
	/// visitor for each converted schema.
	/// </summary>
	public class SchemaConverter{
		private DataPointTracker m_DpTracker;
		private DataPointTrackers m_DpTrackers;
		private NameGuidTracker m_SchemaTracker;
		private NameGuidTracker m_ChartTracker;
		/// <summary>
		/// Holds the folder the schema's background image is looked up in; only the image's file
		/// name is appended to it.
		/// </summary>
		private string m_BitmapSourcePath;
		/// <summary>
		/// Holds the folder for PNG output; ConvertBitmap concatenates it directly with file names,
		/// so it needs a trailing separator.
		/// </summary>
		private string m_BitmapOutputPath;
		private bool m_UseAlvoTixAlarmDpCore;
		private ButtonStyle m_ButtonStyle;
		private string m_BaseOutputPath;
		private Guid m_ProjectId;
		private string m_SchemaLinksMappingFile;

		/// <summary>
		/// Maps project id to schema id to the distinct output image file names; stays null, and
		/// nothing is recorded, until InitProjectsSchemasImagesList runs.
		/// </summary>
		public static Dictionary<Guid, Dictionary<Guid, List<string>>> ProjectsSchemasImages;

		internal SchemaConverter(DataPointTracker dpTracker, NameGuidTracker schemaTracker, string bitmapSourcePath, string bitmapOutputPath, NameGuidTracker chartTracker, DataPointTrackers dpTrackers, bool useAlvoTixAlarmDpCore, ButtonStyle buttonStyle, string baseOutputPath, Guid projectId, string schemaLinksMappingFile){
			m_DpTracker = dpTracker;
			m_DpTrackers = dpTrackers;
			m_SchemaTracker = schemaTracker;
			m_ChartTracker = chartTracker;
			m_BitmapSourcePath = bitmapSourcePath;
			m_BitmapOutputPath = bitmapOutputPath;
			m_UseAlvoTixAlarmDpCore = useAlvoTixAlarmDpCore;
			m_ButtonStyle = buttonStyle;
			m_BaseOutputPath = baseOutputPath;
			m_ProjectId = projectId;
			m_SchemaLinksMappingFile = schemaLinksMappingFile;
		}

		/// <summary>
		/// Performs conversion from Proxy schema to Scada schema and deletes the source file afterwards.
		/// </summary>
		/// <param name="sourceFileName">Source schema file name for reading.</param>
		/// <param name="outputFileName">Output schema file name for writing.</param>
		public void Convert(string sourceFileName, string outputFileName){
			// Both streams are closed before the source is deleted; if reading the schema throws,
			// the exception escapes and the source file is kept.
			using(var inputStream = File.OpenRead(sourceFileName)){
				using(var outputStream = File.Create(outputFileName)){
					Convert(inputStream, outputStream);
				}
			}
			File.Delete(sourceFileName);
		}

		private void Convert(FileStream sourceStream, FileStream outputStream){
			// Deserialization errors are not caught here and reach the caller of Convert.
			var schema = new RalrovoXmlSerializer(sourceStream).ReadRoot<Schema>(Shared.VisionDataModel.Namespaces.ProxyNamespace, Shared.VisionDataModel.Namespaces.SchemaRootElementName);
			Page sch = new Page(schema.GUID);
			SchemaConverterVisitor schemaConverterVisitor = new SchemaConverterVisitor(schema, sch, m_DpTracker, m_SchemaTracker, m_BitmapSourcePath, m_BitmapOutputPath, m_ChartTracker, m_DpTrackers, m_UseAlvoTixAlarmDpCore, m_ButtonStyle, m_BaseOutputPath, m_ProjectId, m_SchemaLinksMappingFile);
			sch.ViewBox.BackgroundColor = SchemaConverterVisitor.GetColorString(schema.BackgroundColor);
			if(schema.BackgroundImageShow){
				sch.ViewBox.BackgroundImageTransparent = schema.BackgroundImageTransparent;
				sch.ViewBox.BackgroundImageStretch = schema.BackgroundImageStretch;
				string bitmap = Path.GetFileName(schema.BackgroundImage);
				// A stretched background is not cropped; a metafile is rendered at the schema's
				// size. An unstretched one is cropped or padded to the schema's width and height
				// from the top-left corner. Both use first-pixel white masking when transparency
				// is on.
				if(sch.ViewBox.BackgroundImageStretch)
					bitmap = ConvertBitmap(m_ProjectId, sch.Id, string.Format("{0}{1}{2}", m_BitmapSourcePath, Path.DirectorySeparatorChar, bitmap), m_BitmapOutputPath, Color.FromRgb(255, 255, 255), schema.BackgroundImageTransparent, true, false, 0, 0, schema.Width, schema.Height);
				else
					bitmap = ConvertBitmap(m_ProjectId, sch.Id, string.Format("{0}{1}{2}", m_BitmapSourcePath, Path.DirectorySeparatorChar, bitmap), m_BitmapOutputPath, Color.FromRgb(255, 255, 255), schema.BackgroundImageTransparent, true, true, schema.Width, schema.Height);
				// The page stores only the returned file name. If conversion failed, that is the
				// source file's name.
				sch.ViewBox.BackgroundImage = bitmap;
			}
			// The traverser visits the schema and then each gadget returned by the selector,
			// letting the visitor add controls to the page.
			var visitor = new SimpleTraverser(schemaConverterVisitor, sourceSchema => ((Schema)sourceSchema).Gadgets);
			try{
				visitor.RunOn(schema);
			} catch(Exception ex){
				// A failing gadget stops the traversal, but the exception is only logged, so the
				// page is still written with whatever was converted up to that point.
				ScadaDataConverter.WriteToLog($"Exception when converting schema: {ex.ToString()}");
			}
			new RalrovoXmlSerializer(outputStream).WriteRoot(SCADA.Modules.Schemas.Shared.Namespaces.SchemaNamespace, sch.DefaultName, sch);
		}

		/// <summary>
		/// Converts source path which conains bitmaps into dest path combined with all subfolders of source file as is (without any changes).
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="outputPath"></param>
		public static void ConvertBitmaps(string sourcePath, string outputPath){
			// A missing source folder is ignored. Every file found in any subfolder is written
			// straight into outputPath under its own name, with no masking or cropping, and files
			// that fail to decode are skipped silently.
			if(Directory.Exists(sourcePath)){
				ScadaDataConverter.EnsurePathExists(outputPath);
				foreach(var f in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories)){
					ConvertBitmap(Guid.Empty, Guid.Empty, f, outputPath, Color.FromRgb(255, 255, 255), false, false, false, 0, 0, -1, -1);
				}
			}
		}

		public static void InitProjectsSchemasImagesList(){
			ProjectsSchemasImages = new Dictionary<Guid, Dictionary<Guid, List<string>>>();
		}

		/// <summary>
		/// Returns the output file name without its folder, and never throws. Any failure leaves
		/// the returned name equal to the source file's name.
		/// </summary>
		public static string ConvertBitmap(Guid projectId, Guid schemaId, string bitmapFile, string outputPath, Color transparentColor, bool useTransparentColor = false, bool useFirstPixel = false, bool crop = false, int cropWidth = 0, int cropHeight = 0, int resultWidth = -1, int resultHeight = -1){
			var outputFileName = bitmapFile;
			try{
				// When the exact path is missing, the source folder and its subfolders are
				// searched for a file with the same name, and the first match is used. With no
				// match, the original path is kept and loading fails below.
				if(!File.Exists(bitmapFile)){
					var dirWithCaseInsensitiveSearch = Directory.GetFiles(Path.GetDirectoryName(bitmapFile), Path.GetFileName(bitmapFile), SearchOption.AllDirectories);
					foreach(var dir in dirWithCaseInsensitiveSearch){
						bitmapFile = dir;
						break;
					}
				}
				var sourceBitmapSource = (BitmapSource)null;
				try{
					sourceBitmapSource = new BitmapImage(new Uri(bitmapFile));
				} catch(Exception){
					//metafile *.emf
					//https://stackoverflow.com/questions/6732057/how-to-load-a-metafile-into-a-bitmapsource-type
					if(Path.GetExtension(bitmapFile).EndsWith("MF", true, CultureInfo.InvariantCulture)){
						sourceBitmapSource = ToBitmapSource(bitmapFile, resultWidth, resultHeight);
					}
				}

				if(sourceBitmapSource != null){
					var bitmapSource = sourceBitmapSource;
					if(useTransparentColor)
						bitmapSource = BitmapHelpers.MaskBitmapSource(sourceBitmapSource, transparentColor, useFirstPixel);
					if(!Directory.Exists(outputPath)){
						Directory.CreateDirectory(outputPath);
					}
					// The masked name encodes the options, so different masks of one image do not
					// overwrite each other. For example, pump.bmp with white and first-pixel
					// masking becomes pump_tr_t_#FFFFFFFF.png. Every '+' in the whole path is
					// replaced with '_'.
					if(useTransparentColor)
						outputFileName = $"{outputPath}{Path.GetFileNameWithoutExtension(bitmapFile)}{(useTransparentColor ? "_tr" : "")}{(useFirstPixel ? "_t" : "_f")}_{transparentColor.ToString()}.png".Replace('+', '_');
					else
						outputFileName = $"{outputPath}{Path.GetFileNameWithoutExtension(bitmapFile)}.png".Replace('+', '_');
					if(crop){
						// An image narrower or shorter than the crop area is clipped to what
						// exists and drawn onto a cropWidth x cropHeight canvas at 96 DPI, leaving
						// the rest transparent. For example, an 800x600 image with a 1024x768
						// schema gives a 1024x768 PNG with the picture in its top-left corner.
						if(bitmapSource.PixelWidth < cropWidth || bitmapSource.PixelHeight < cropHeight){
							//from https://social.msdn.microsoft.com/Forums/vstudio/en-US/9eaded8e-9a23-47e6-9fdc-bbdd33eb595b/convert-a-wrong-size-image-into-the-correct-size?forum=wpf
							BitmapSource cropedBitmap = new CroppedBitmap(bitmapSource, new System.Windows.Int32Rect { X = 0, Y = 0, Width = Math.Min(cropWidth, bitmapSource.PixelWidth), Height = Math.Min(cropHeight, bitmapSource.PixelHeight) });
							int outputWidth = cropWidth;
							int outputHeight = cropHeight;

							var group = new DrawingGroup();
							group.Children.Add(new ImageDrawing(cropedBitmap, new System.Windows.Rect(0, 0, cropedBitmap.PixelWidth, cropedBitmap.PixelHeight)));

							DrawingVisual dv = new DrawingVisual();
							DrawingContext dc = dv.RenderOpen();
							dc.DrawDrawing(group);
							dc.Close();

							Imaging.RenderTargetBitmap bmpRender = new Imaging.RenderTargetBitmap(outputWidth, outputHeight, 96, 96, PixelFormats.Default);
							bmpRender.Render(dv);

							BitmapHelpers.SaveBitmapSource(BitmapFrame.Create(bmpRender), outputFileName, new PngBitmapEncoder());
						} else{
							// Otherwise the top-left cropWidth x cropHeight region is cut out
							// exactly.
							BitmapHelpers.SaveBitmapSource(new CroppedBitmap(bitmapSource, new System.Windows.Int32Rect { X = 0, Y = 0, Width = cropWidth, Height = cropHeight }), outputFileName, new PngBitmapEncoder());
						}
					} else{
						BitmapHelpers.SaveBitmapSource(bitmapSource, outputFileName, new PngBitmapEncoder());
					}
				}

			}
			catch(Exception){
			}
			// Recording runs even after a failure, then with the source name; names already listed
			// for the schema are not added twice.
			if(ProjectsSchemasImages != null){
				if(!ProjectsSchemasImages.ContainsKey(projectId)){
					ProjectsSchemasImages[projectId] = new Dictionary<Guid, List<string>>();
				}
				if(!ProjectsSchemasImages[projectId].ContainsKey(schemaId)){
					ProjectsSchemasImages[projectId][schemaId] = new List<string>();
				}
				if(!ProjectsSchemasImages[projectId][schemaId].Contains(Path.GetFileName(outputFileName))){
					ProjectsSchemasImages[projectId][schemaId].Add(Path.GetFileName(outputFileName));
				}
			}

			return Path.GetFileName(outputFileName);
		}

		public static BitmapSource ToBitmapSource(string path, int resultWidth = -1, int resultHeight = -1){
			//http://www.java2s.com/Tutorial/CSharp/0420__Graphics/DrawImageScaledImagetoaGraphicsobject.htm
			//https://stackoverflow.com/questions/1872824/how-to-get-the-size-of-an-emf-or-wmf-image

			using(var mf = new Metafile(path)){
				// A result size of -1 falls back to the metafile's own size in that dimension. The
				// metafile is scaled into the bitmap, which keeps the metafile's resolution.
				using(var bm = new Bitmap(resultWidth != -1 ? resultWidth : mf.Width, resultHeight != -1 ? resultHeight : mf.Height)){
					bm.SetResolution(mf.HorizontalResolution, mf.VerticalResolution);
					using(Graphics g = Graphics.FromImage(bm)){
						g.DrawImage(mf, new System.Drawing.Rectangle(0, 0, resultWidth != -1 ? resultWidth : mf.Width, resultHeight != -1 ? resultHeight : mf.Height));
						var retval = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bm.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						return retval;
					}
				}
			}


		}

		/// <summary>
		/// Converts every "*.sch.imported" file in a folder using a station file's data point
		/// mappings, without bitmap folders or a chart tracker, and with a fixed temporary base
		/// output path.
		/// </summary>
		public static void ConverterDemo(string stationFile, string schemasDirectory){
			ScadaDataConverter.PrepareTypes_Fixme_ToBeSolvedInADifferentWay();
			DataPointTracker dataPointTracker;
			NameGuidTracker schemaTracker;
			using(var inputStream = File.OpenRead(stationFile)){
				var station = new RalrovoXmlSerializer(inputStream).ReadRoot<Shared.VisionDataModel.Station>(Shared.VisionDataModel.Namespaces.ProxyNamespace, Shared.VisionDataModel.Namespaces.StationRootElementName);
				var converter = new ScadaDataConverter();
				dataPointTracker = converter.PrepareMappings(station);
				schemaTracker = new NameGuidTracker();
				schemaTracker.AddStationMapping(station.Id, station.Name);
			}
			var schemasConverter = new SchemaConverter(dataPointTracker, schemaTracker, "", "", null, null, false, ButtonStyle.Default, @"c:\temp\", Guid.Empty, string.Empty);
			foreach(var f in Directory.GetFiles(schemasDirectory, "*.sch.imported")){
				// GetFileNameWithoutExtension drops only the last extension, so "a.sch.imported"
				// is written as "a.sch" next to it.
				schemasConverter.Convert(f, Path.GetDirectoryName(f) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(f));
				// Convert has already deleted the file; File.Delete does not throw for a missing
				// file.
				File.Delete(f);
			}
		}
	}

	/// <summary>
	/// Lookup tables filled before conversion. The first id added for a key is kept, later
	/// duplicates are ignored, and unknown keys resolve to Guid.Empty.
	/// </summary>
	internal class NameGuidTracker{
		/// <summary>
		/// Tuple keys compare by value, so equal project id and name pairs hit the same entry.
		/// </summary>
		private Dictionary<Tuple<Guid, string>, Guid> m_NameIdMapping;
		private Dictionary<string, Guid> m_StationIdMapping;

		public NameGuidTracker(){
			m_NameIdMapping = new Dictionary<Tuple<Guid, string>, Guid>();
			m_StationIdMapping = new Dictionary<string, Guid>();
		}

		public void AddMapping(Guid projectId, string name, Guid id){
			if(!m_NameIdMapping.ContainsKey(new Tuple<Guid, string>(projectId, name))){
				m_NameIdMapping.Add(new Tuple<Guid, string>(projectId, name), id);
			}
		}

		internal Guid GetId(Guid projectId, string name){
			Guid id;
			return m_NameIdMapping.TryGetValue(new Tuple<Guid, string>(projectId, name), out id) ? id : Guid.Empty;
		}

		public void AddStationMapping(Guid stationId, string stationName){
			if(!m_StationIdMapping.ContainsKey(stationName)){
				m_StationIdMapping.Add(stationName, stationId);
			}
		}

		internal Guid GetStationId(string stationName){
			Guid id;
			return m_StationIdMapping.TryGetValue(stationName, out id) ? id : Guid.Empty;
		}
	}
}
