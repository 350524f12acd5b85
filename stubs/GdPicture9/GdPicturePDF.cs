// Stand-in for the commercial PDF toolkit behind Stamp.StampPdf (served by no package registry):
// the members StampPdf calls, doing the work with the PdfPig package. Positions and text sizes are
// in the measurement unit set (millimetres) from the bottom-left origin; page sizes are in points.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Graphics.Operations.SpecialGraphicsState;
using UglyToad.PdfPig.Writer;

namespace GdPicture9
{
  public enum GdPictureStatus { OK = 0, GenericError = 1 }

  public enum PdfMeasurementUnit { PdfMeasurementUnitMillimeter = 2 }

  public enum PdfOrigin { PdfOriginBottomLeft = 3 }

  public enum PdfTextMode { PdfTextModeFill = 0 }

  /// <summary>The standard-14 fonts, numbered as Stamp.StandardFont numbers them.</summary>
  public enum PdfStandardFont
  {
    PdfStandardFontCourier = 1, PdfStandardFontCourierOblique = 2, PdfStandardFontCourierBold = 3,
    PdfStandardFontCourierBoldOblique = 4, PdfStandardFontHelvetica = 5, PdfStandardFontHelveticaOblique = 6,
    PdfStandardFontHelveticaBold = 7, PdfStandardFontHelveticaBoldOblique = 8, PdfStandardFontTimesRoman = 9,
    PdfStandardFontTimesItalic = 10, PdfStandardFontTimesBold = 11, PdfStandardFontTimesBoldItalic = 12,
    PdfStandardFontSymbol = 13, PdfStandardFontZapfDingbats = 14
  }

  /// <summary>Records the key it is given and unlocks nothing.</summary>
  public class LicenseManager
  {
    public string Key { get; private set; }

    public bool RegisterKEY(string key)
    {
      this.Key = key;
      // Always false, whatever the key; the real toolkit returns true when it accepts the key.
      return false;
    }
  }

  public class GdPicturePDF
  {
    private PdfDocument document;
    private PdfDocumentBuilder builder;
    private List<PdfPageBuilder> pages = new List<PdfPageBuilder>();
    private int pageNo;
    private double unit = 72.0 / 25.4;
    private double textSize = 12;
    private Dictionary<string, Standard14Font> fontKinds = new Dictionary<string, Standard14Font>();
    private Dictionary<string, PdfDocumentBuilder.AddedFont> fonts = new Dictionary<string, PdfDocumentBuilder.AddedFont>();

    public GdPictureStatus LoadFromFile(string path, bool loadInMemory)
    {
      try
      {
        // The whole file is read into memory whatever loadInMemory says.
        this.document = PdfDocument.Open(File.ReadAllBytes(path));
        this.builder = new PdfDocumentBuilder();
        for (int i = 1; i <= this.document.NumberOfPages; i++)
        {
          this.pages.Add(this.builder.AddPage(this.document, i));
        }
        return GdPictureStatus.OK;
      }
      catch
      {
        return GdPictureStatus.GenericError;
      }
    }

    public GdPictureStatus SelectPage(int page)
    {
      // Any page number is taken with OK here, while the real toolkit reports a page out of range.
      this.pageNo = page;
      return GdPictureStatus.OK;
    }

    public void SetMeasurementUnit(PdfMeasurementUnit measurementUnit)
    {
      // The argument is ignored: the unit is always millimetres.
      this.unit = 72.0 / 25.4;
    }

    /// <summary>
    /// Empty body: positions are always measured from the bottom-left.
    /// </summary>
    public void SetOrigin(PdfOrigin origin)
    {
    }

    public int GetPageRotation()
    {
      return this.document.GetPage(this.pageNo).Rotation.Value;
    }

    public float GetPageWidth()
    {
      return (float)this.document.GetPage(this.pageNo).MediaBox.Bounds.Width;
    }

    public float GetPageHeight()
    {
      return (float)this.document.GetPage(this.pageNo).MediaBox.Bounds.Height;
    }

    public string AddStandardFont(PdfStandardFont font)
    {
      string name = font.ToString().Substring("PdfStandardFont".Length);
      if (!this.fonts.ContainsKey(name))
      {
        Standard14Font kind = (Standard14Font)Enum.Parse(typeof(Standard14Font), name);
        this.fontKinds[name] = kind;
        this.fonts[name] = this.builder.AddStandard14Font(kind);
      }
      return name;
    }

    public float GetTextWidth(string fontName, float fontSize, string text)
    {
      var letters = this.Page.MeasureText(text, fontSize, new PdfPoint(0, 0), this.fonts[fontName]);
      if (letters.Count == 0)
      {
        return 0;
      }
      return (float)((letters[letters.Count - 1].EndBaseLine.X - letters[0].StartBaseLine.X) / this.unit);
    }

    public float GetTextHeight(string fontName, float fontSize)
    {
      var metrics = Standard14.GetAdobeFontMetrics(this.fontKinds[fontName]);
      return (float)((metrics.Ascender - metrics.Descender) / 1000 * fontSize / this.unit);
    }

    public void SetTextMode(PdfTextMode mode)
    {
      this.Page.SetTextRenderingMode(TextRenderingMode.Fill);
    }

    public void SetTextSize(float size)
    {
      this.textSize = size;
    }

    public void SetLineColor(Color color)
    {
      this.Page.SetStrokeColor(color.R, color.G, color.B);
    }

    public void SetFillColor(Color color)
    {
      this.Page.SetTextAndFillColor(color.R, color.G, color.B);
    }

    public GdPictureStatus DrawText(string fontName, float x, float y, string text)
    {
      return this.DrawRotatedText(fontName, x, y, text, 0);
    }

    /// <summary>Draws the text with its baseline starting at (x, y), turned counter-clockwise by angle degrees.</summary>
    public GdPictureStatus DrawRotatedText(string fontName, float x, float y, string text, float angle)
    {
      double r = angle * Math.PI / 180;
      double cos = Math.Round(Math.Cos(r), 10);
      double sin = Math.Round(Math.Sin(r), 10);
      var operations = this.Page.CurrentStream.Operations;
      operations.Add(Push.Value);
      operations.Add(new ModifyCurrentTransformationMatrix(new double[] { cos, sin, -sin, cos, x * this.unit, y * this.unit }));
      this.Page.AddText(text, this.textSize, new PdfPoint(0, 0), this.fonts[fontName]);
      operations.Add(Pop.Value);
      return GdPictureStatus.OK;
    }

    public GdPictureStatus SaveToFile(string path)
    {
      File.WriteAllBytes(path, this.builder.Build());
      return GdPictureStatus.OK;
    }

    public void CloseDocument()
    {
      this.builder.Dispose();
      this.document.Dispose();
    }

    private PdfPageBuilder Page
    {
      get { return this.pages[this.pageNo - 1]; }
    }
  }
}
