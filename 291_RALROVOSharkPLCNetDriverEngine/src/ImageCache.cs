/*
 * Keeps the loaded executable image twice: parsed as a SharkExecutableImage and as the raw bytes
 * it came from. The raw bytes are saved as JSON in image.data under the working directory.
 * SetImage(byte[]) parses the bytes with the given OEM parameters and can also write them to disk.
 * ReloadWithParams parses the kept raw bytes again with new parameters and does not save.
 * TryToLoadFromDisk reads the file back and parses it with an empty parameter set. A parse failure
 * clears both fields, so the parsed image and the raw bytes are set and cleared together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

using RALROVO.SharkPLC.ExecutableImage;

using Microsoft.Extensions.Logging;

using ExecutableImageNamespace = RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
  internal class ImageCache
  {
    private readonly ILogger m_Logger;
    private readonly AvailableSectionCreators m_SectionCreators;
    private readonly string m_WorkingDirectory;
    private SharkExecutableImage m_Image;
    /// <summary>
    /// Kept after parsing so that ReloadWithParams can build the image again from the same bytes
    /// with other OEM parameters.
    /// </summary>
    private byte[] m_RawImage;

    public ExecutableImageNamespace.SharkExecutableImage Image { get => m_Image; }

    public ImageCache(ILogger logger, AvailableSectionCreators sectionCreators, string workingDirectory)
    {
      m_Logger = logger;
      m_SectionCreators = sectionCreators;
      m_WorkingDirectory = workingDirectory;
    }

    public bool TryToLoadFromDisk()
    {
      try
      {
        m_Logger?.LogInformation("Trying to load the image from the disk");
        string filePath = GetFilePath();
        if (File.Exists(filePath))
        {
          // A read, deserialization or Check failure goes to the catch below, which clears the
          // cache and makes the method return false.
          ImageDocument image = JsonSerializer.Deserialize<ImageDocument>(File.ReadAllText(filePath), CreateOptions());
          image.Check();
          m_Logger?.LogInformation("Image successfully loaded from disk");
          // OEM parameters are not saved with the file, so an image restored from disk is parsed
          // with an empty parameter set and is not written back.
          SetImage(image.Image, oemParameters: new Dictionary<string, object>(), saveToDisk: false);
          return true;
        }
        else
        {
          m_Logger?.LogInformation("File doesn't exists, load skipped");
        }
      }
      catch (Exception ex)
      {
        Clear();
        m_Logger?.LogInformation($"Cannot load the image from disk: {ex}");
      }
      return false;
    }

    /// <summary>
    /// Reading and writing use the same options, so enum values are written as names and read back
    /// as names.
    /// </summary>
    private static JsonSerializerOptions CreateOptions()
    {
      return new JsonSerializerOptions
      {
        Converters = { new JsonStringEnumConverter() }
      };
    }

    private string GetFilePath() =>
      Path.Combine(m_WorkingDirectory, "image.data");

    /// <summary>
    /// This overload does no parsing. A failed save is only logged, and the in-memory image stays
    /// set.
    /// </summary>
    private void SetImage(SharkExecutableImage sharkImage, byte[] image, bool saveToDisk)
    {
      m_Image = sharkImage;
      m_RawImage = image;
      if (saveToDisk)
      {
        try
        {
          m_Logger?.LogInformation("Trying to save the image to disk");
          ImageDocument imageDocument = new ImageDocument(m_RawImage);
          using (StreamWriter writer = new StreamWriter(GetFilePath()))
          {
            writer.Write(JsonSerializer.Serialize(imageDocument, CreateOptions()));
          }
          m_Logger?.LogInformation("Image successfully saved to disk");
        }
        catch (Exception ex)
        {
          m_Logger?.LogInformation($"Cannot save the image to disk: {ex}");
        }
      }
    }

    /// <summary>
    /// On any parse failure the cache is cleared before the exception is rethrown. A failed upload
    /// therefore also drops the image that was loaded before.
    /// </summary>
    internal void SetImage(byte[] image, Dictionary<string, object> oemParameters, bool saveToDisk)
    {
      try
      {
        using (var ms = new MemoryStream(image))
        {
          var sharkImage = ExecutableImageNamespace.SharkExecutableImage.ReadFromStream(ms, true, null, new OemParametersStorage(oemParameters));
          SetImage(sharkImage, image, saveToDisk);
        }
      }
      catch
      {
        Clear();
        throw;
      }
    }

    internal void Clear()
    {
      m_Image = null;
      m_RawImage = null;
    }

    /// <summary>
    /// If no raw image is cached, the MemoryStream constructor throws on the null array, and
    /// SetImage clears and rethrows.
    /// </summary>
    internal void ReloadWithParams(Dictionary<string, object> oemParameters)
    {
      SetImage(m_RawImage, oemParameters, false);
    }
  }
}
