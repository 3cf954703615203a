/*
 * Derives print geometry for one schema document: effective margins, the printable page size in
 * inches and in document units, the print scale, and how many pages the document spans. The page
 * settings, printer settings and hard margins are static and shared by every instance, and margins
 * and paper size are read from and written to FUPLAGlobalPrintingSettings. Orientation, auto-fit
 * and scale belong to each instance. Margins and paper sizes are in hundredths of an inch, as
 * System.Drawing.Printing uses, and are multiplied by 0.01 wherever inches are returned.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;


using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.DialogsForms;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public class PLCSchemaPrintLayoutData
	{
		protected bool m_AutoFitOnPage;
		protected static PageSettings  m_PagePrintSettings;
		protected static PrinterSettings m_PagePrinterSettings;
		protected bool m_PageLandscapeOrientation;

		protected static float m_PageHardMarginX;
		protected static float m_PageHardMarginY;
		/// <summary>
		/// Raises left and top to at least the printer's hard margins, which stay 0 until
		/// SetPageSettings runs; right and bottom pass through. A left margin of 20 against a hard
		/// margin of 25.5 gives (int)25.5 = 25.
		/// </summary>
		public static Margins PagePrintMarginsEffective
		{
			get
			{
				Margins Res = new Margins();

				Res.Left = PagePrintMargins.Left > m_PageHardMarginX ? PagePrintMargins.Left : (int)m_PageHardMarginX;
				Res.Right = PagePrintMargins.Right;
			
				Res.Top = PagePrintMargins.Top > m_PageHardMarginY ? PagePrintMargins.Top : (int)m_PageHardMarginY;
                Res.Bottom = PagePrintMargins.Bottom;
				return Res;
			}
		}

		/// <summary>
		/// The attributes' landscape or portrait values, multiplied by 100 into the
		/// hundredths-of-an-inch unit of Margins.
		/// </summary>
		public Margins PrintingDecorsMargins
		{
			get
			{
				Margins Res = new Margins();
				if(PageLandscapeOrientation)
				{
					Res.Left = (int)(ActualSchemaVisualAttributes.PrintingLeftDecorsMarginL*100.0f);
					Res.Right = (int)(ActualSchemaVisualAttributes.PrintingRightDecorsMarginL*100.0f);
					Res.Top = (int)(ActualSchemaVisualAttributes.PrintingTopDecorsMarginL*100.0f);
					Res.Bottom = (int)(ActualSchemaVisualAttributes.PrintingBottomDecorsMarginL*100.0f);
				}
				else
				{
					Res.Left = (int)(ActualSchemaVisualAttributes.PrintingLeftDecorsMarginP*100.0f);
					Res.Right = (int)(ActualSchemaVisualAttributes.PrintingRightDecorsMarginP*100.0f);
					Res.Top = (int)(ActualSchemaVisualAttributes.PrintingTopDecorsMarginP*100.0f);
					Res.Bottom = (int)(ActualSchemaVisualAttributes.PrintingBottomDecorsMarginP*100.0f);
				}
				return Res;
			}
		}


		private float m_PrintScale = 1.0f;
		/// <summary>
		/// With auto-fit, the printable page is converted to document units and each axis gives the
		/// scale at which the document fits, after a 0.1 slack, and the smaller scale wins. A page
		/// of 8×10 in at ratio 100 with a 1600×1000 document gives 799.9/1600 ≈ 0.5 and 999.9/1000
		/// ≈ 1, so ≈ 0.5. The setter stores its value even while auto-fit is on.
		/// </summary>
		public float PrintScale
		{
			get
			{
				float res = 1.0f;
				if(AutoFitOnPage)
				{
					SizeF vPageInch = DocumentPageInchSize;
					SizeF vSize = DocumentSize;
					vPageInch.Width *= Document.ActualSchemaVisualAttributes.PrintingInchToLogUnitRatio;
					vPageInch.Height *= Document.ActualSchemaVisualAttributes.PrintingInchToLogUnitRatio;
					float resByWidth = (vPageInch.Width-0.1f)/vSize.Width;
					float resByHeight = (vPageInch.Height-0.1f)/vSize.Height;
					res = resByWidth < resByHeight ? resByWidth : resByHeight;
				}
				else
				{
					res = m_PrintScale;
				}
				return res;
			}
			set
			{
				m_PrintScale = value;
			}
		}


		protected SizeF m_DocumentOffset;
		public SizeF DocumentOffset
		{
			get
			{
				return m_DocumentOffset;
			}
			set
			{
				m_DocumentOffset = value;
			}
		}
		public static Margins PagePrintMargins
		{
			get
			{
				return FUPLAGlobalPrintingSettings.PrintingMargins;
			}
			set
			{
				FUPLAGlobalPrintingSettings.PrintingMargins = value;
			}
		}


		public static PaperSize PagePrintSize
		{
			get
			{
				return FUPLAGlobalPrintingSettings.PrintingPaperSize;
			}
			set
			{
				FUPLAGlobalPrintingSettings.PrintingPaperSize = value;
			}
		}
		public static float PageHardMarginX
		{
			get
			{
				return m_PageHardMarginX;
			}
		}
		public static float PageHardMarginY
		{
			get
			{
				return m_PageHardMarginY;
			}
		}

		static PLCSchemaPrintLayoutData()
		{
			m_PagePrintSettings = new PageSettings();

			m_PagePrinterSettings = new PrinterSettings();
		}

		public PLCSchemaPrintLayoutData(PLCSchemaDocument doc)
		{
			m_Document = doc;
		}

		/// <summary>
		/// Replaces the settings shared by all instances and caches their hard margins for
		/// PagePrintMarginsEffective.
		/// </summary>
		public static void SetPageSettings(PageSettings settings)
		{
			m_PagePrintSettings = settings;
			m_PageHardMarginX = settings.HardMarginX;
			m_PageHardMarginY = settings.HardMarginY;
		}

		public bool AutoFitOnPage
		{
			get
			{
				return m_AutoFitOnPage;
			}
			set
			{
				m_AutoFitOnPage = value;
			}
		}

		PLCSchemaDocument m_Document;
		public PLCSchemaDocument Document
		{
			get
			{
				return m_Document;
			}
			set
			{
				m_Document = value;
			}
		}

		public SizeF DocumentSize
		{
			get
			{
				SizeF  Res = Document.SchemaVariablesBounds.Size;
				return Res;
			}
		}

		public PointF DocumentTopLeft
		{
			get
			{
				return Document.SchemaVariablesBounds.Location;
			}
		}

		public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
		{
			get
			{
				return Document.ActualSchemaVisualAttributes;
			}
		}

		/// <summary>
		/// Writes the margins, this instance's orientation and the paper size into the shared
		/// static object before returning it, so the object reflects the most recent read.
		/// </summary>
		public PageSettings PagePrintSettings
		{
			get
			{
				m_PagePrintSettings.Margins = PagePrintMargins;
				m_PagePrintSettings.Landscape = PageLandscapeOrientation;
				m_PagePrintSettings.PaperSize = PagePrintSize;
				return m_PagePrintSettings;
			}
		}

		public PrinterSettings PagePrinterSettings
		{
			get
			{
				return m_PagePrinterSettings;
			}
		}

		public bool PageLandscapeOrientation
		{
			get
			{
				bool res = m_PageLandscapeOrientation;
				return res;
			}
			set
			{
				m_PageLandscapeOrientation = value;
			}
		}

		/// <summary>
		/// Pages needed across, rounded up: a 1500-unit-wide document on 800-unit pages gives
		/// 1.875, i.e. 2. The Exact variants return the same ratio without rounding.
		/// </summary>
		public int HorizontalPagesCount
		{
			get
			{
				SizeF size = DocumentSize;
				return (int)Math.Ceiling(
					size.Width/(float)DocumentPageLogUnitSize.Width);
			}
		}
		public int VerticalPagesCount
		{
			get
			{
				SizeF size = DocumentSize;
				return (int)Math.Ceiling(
					size.Height/(float)DocumentPageLogUnitSize.Height);
			}
		}
		public float ExactHorizontalPagesCount
		{
			get
			{
				SizeF size = DocumentSize;
				return 
					size.Width/(float)DocumentPageLogUnitSize.Width;
			}
		}
		public float ExactVerticalPagesCount
		{
			get
			{
				SizeF size = DocumentSize;
				return 
					size.Height/(float)DocumentPageLogUnitSize.Height;
			}
		}

		/// <summary>
		/// Top-left of the document area in inches: the effective page margin plus the decoration
		/// margin.
		/// </summary>
		public SizeF DocumentPageInchOffset
		{
			get
			{
				SizeF res = SizeF.Empty;

				res.Width = PagePrintMarginsEffective.Left;
				res.Height = PagePrintMarginsEffective.Top;

				res.Width *= 0.01f;
				res.Height *= 0.01f;

				res.Width += PrintingDecorsMargins.Left*0.01f;
				res.Height += PrintingDecorsMargins.Top*0.01f;

				return res;
			}
		}
		/// <summary>
		/// A printable width of 6 in at ratio 100 and scale 0.5 gives 1200 units, so a smaller
		/// scale fits more of the document on each page.
		/// </summary>
		public SizeF DocumentPageLogUnitSize
		{
			get
			{
				SizeF res = DocumentPageInchSize;
				res.Width = res.Width*ActualSchemaVisualAttributes.PrintingInchToLogUnitRatio/PrintScale; 
				res.Height = res.Height*ActualSchemaVisualAttributes.PrintingInchToLogUnitRatio/PrintScale; 
				return res;
			}
		}

		/// <summary>
		/// Width and height are swapped for landscape, then margins and decoration margins are
		/// removed from both sides. For example, a width of 850 with margins of 100 and decorations
		/// of 50 per side leaves 550 hundredths, i.e. 5.5 in.
		/// </summary>
		public SizeF DocumentPageInchSize
		{
			get
			{
				SizeF res = SizeF.Empty;
				RectangleF elongatedPage = 
					PageLandscapeOrientation? 
					new System.Drawing.Rectangle(
					0, 
					0, 
					PagePrintSize.Height, 
					PagePrintSize.Width):
					new System.Drawing.Rectangle(
					0, 
					0, 
					PagePrintSize.Width, 
					PagePrintSize.Height)
					;

				elongatedPage.Width -= PagePrintMarginsEffective.Left + PagePrintMarginsEffective.Right
										+PrintingDecorsMargins.Left + PrintingDecorsMargins.Right;
				elongatedPage.Height -= PagePrintMarginsEffective.Top + PagePrintMarginsEffective.Bottom
										+PrintingDecorsMargins.Top + PrintingDecorsMargins.Bottom;

				elongatedPage.Width *= 0.01f;
				elongatedPage.Height *= 0.01f;


				res = elongatedPage.Size; 
				return res;
			}
		}

		/// <summary>
		/// Like DocumentPageInchSize but without removing the decoration margins;
		/// PrintDecorationsInchOffset gives its top-left corner.
		/// </summary>
		public SizeF PrintDecorationsInchSize
		{
			get
			{
				SizeF res = SizeF.Empty;
				RectangleF elongatedPage = 
					PageLandscapeOrientation? 
					new System.Drawing.Rectangle(
					0, 
					0, 
					PagePrintSize.Height, 
					PagePrintSize.Width):
					new System.Drawing.Rectangle(
					0, 
					0, 
					PagePrintSize.Width, 
					PagePrintSize.Height)
					;

				elongatedPage.Width -= PagePrintMarginsEffective.Left + PagePrintMarginsEffective.Right;
				elongatedPage.Height -= PagePrintMarginsEffective.Top + PagePrintMarginsEffective.Bottom;

				elongatedPage.Width *= 0.01f;
				elongatedPage.Height *= 0.01f;
				res.Width = elongatedPage.Width; 
				res.Height = elongatedPage.Height; 
				return res;
			}
		}

		public SizeF PrintDecorationsInchOffset
		{
			get
			{
				SizeF res = SizeF.Empty;
				res.Width = PagePrintMarginsEffective.Left;
				res.Height = PagePrintMarginsEffective.Top;
				res.Width *= 0.01f;
				res.Height *= 0.01f;
				return res;
			}
		}


	}
}
