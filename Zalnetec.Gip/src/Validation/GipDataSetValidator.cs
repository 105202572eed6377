namespace Zalnetec.Gip.Validation;

/// <summary>
/// Exception signaling that validation of a GIP data set has failed.
/// </summary>
public sealed class GipDataSetValidationException : Exception
{
    public GipDataSetValidationException(string message)
        : base(message)
    {
    }

    public GipDataSetValidationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// Data type for validating GIP data sets.
/// </summary>
internal static class GipDataSetValidator
{
    /// <summary>
    /// Validates that the given data set directory contains all required files.
    /// </summary>
    /// <param name="dataSetPath">The data set directory.</param>
    /// <exception cref="GipDataSetValidationException">Thrown when one or more required files is missing.</exception>
    public static void ValidateDataSetDirectoryStructure(string dataSetPath)
    {
        // Only file names are compared, so a required file in a subdirectory does not count.
        var filesInDataSetDirectory = Directory.EnumerateFiles(dataSetPath).Select(path => Path.GetFileName(path));

        // All missing files are collected before throwing so one message lists every absent name.
        var missingFiles = new[] {
                Models.GipDataSetConstants.GipNetworkRepository,
                Models.GipDataSetConstants.LinkToWayNamesFileName,
                Models.GipDataSetConstants.WayNamesFileName
            }.Except(filesInDataSetDirectory).ToList();

        if (missingFiles.Count > 0)
        {
            throw new GipDataSetValidationException($"At least one required file is missing: “{string.Join("”, “", missingFiles)}”.");
        }
    }

    /// <summary>
    /// Validates that the given file contains the layers version, LINK and NODE.
    /// </summary>
    /// <param name="layerNames">The names of the layers in the layer names file.</param>
    /// <exception cref="GipDataSetValidationException">Thrown when a required layer is missing in the given file.</exception>
    public static void ValidateLayers(IEnumerable<string?> layerNames)
    {
        // Layer names are compared exactly, so "link" would not satisfy "LINK"; a null entry in
        // layerNames matches nothing required.
        var missingLayers = new string?[] { Models.GipDataSetConstants.LayerNameVersion, Models.GipDataSetConstants.LayerNameLink, Models.GipDataSetConstants.LayerNameNode }.Except(layerNames).ToList();
        if (missingLayers.Count > 0)
        {
            // Every missing layer is named in one message rather than stopping at the first.
            throw new GipDataSetValidationException($"At least one required layer is missing: “{string.Join("”, “", missingLayers)}”.");
        }
    }
}
