using System.Globalization;
using System.Text.RegularExpressions;
using GarneRia.Engine.Vision;
using OpenCvSharp;
using SwBot.Core.Paths;
using SwBot.Core.Profile;
using SwBot.Daemon.Contracts;

using MatSamples = SwBot.Core.Profile.Enums.MatSamples;

namespace SwBot.Daemon;

/// <summary>
/// What "Add" writes, and what "List" and "Update" read: the Texture folder under SwBot.Core/Src,
/// the mirror under <see cref="AppPaths.ImageCache"/>, and the <c>[SampleFile]</c> attribute over a
/// member of <c>Enums.MatSamples</c> in SwBot.Core/Profile/Enums.cs.
///
/// <para>All the reading and writing of Enums.cs is text based.</para>
/// </summary>
internal static class CMatSampleTool
{
    /// <summary>
    /// Both paths are relative to the repository root that FindRepoRoot returns.
    /// </summary>
    private static readonly string TextureFolder = Path.Combine("SwBot.Core", "Src", "Texture");
    private static readonly string EnumsFile = Path.Combine("SwBot.Core", "Profile", "Enums.cs");

    /// <summary>
    /// A letter, then at most 59 letters or digits, so 60 characters at most. The same text becomes
    /// the enum member and the file name.
    /// </summary>
    private static readonly Regex NamePattern = new("^[A-Za-z][A-Za-z0-9]{0,59}$", RegexOptions.Compiled);
    /// <summary>
    /// Parts are joined by '/', with no leading, trailing or doubled slash. '.', '\' and ':' are
    /// not allowed, so neither ".." nor a rooted path passes.
    /// </summary>
    private static readonly Regex SubfolderPattern = new(@"^[A-Za-z0-9 _-]+(/[A-Za-z0-9 _-]+)*$", RegexOptions.Compiled);

    private const string EnumDeclaration = "public enum MatSamples";

    /// <summary>The repository, for a daemon started from the solution rather than from the tray.</summary>
    public static string? FindRepoRoot()
    {
        // Each start folder is walked up to its root. The first folder holding both the solution
        // and Enums.cs wins.
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (DirectoryInfo? folder = new(start); folder is not null; folder = folder.Parent)
            {
                if (File.Exists(Path.Combine(folder.FullName, "SwBot.sln"))
                    && File.Exists(Path.Combine(folder.FullName, EnumsFile)))
                {
                    return folder.FullName;
                }
            }
        }

        return null;
    }

    /// <summary>The subfolders already under the Texture folder, relative to it.</summary>
    public static IReadOnlyList<string> ListFolders(string root)
    {
        string textureRoot = Path.Combine(root, TextureFolder);
        if (!Directory.Exists(textureRoot)) return [];

        // Nested folders are listed too, with '/' between parts, the form the subfolder pattern
        // accepts.
        return Directory.EnumerateDirectories(textureRoot, "*", SearchOption.AllDirectories)
            .Select(folder => Path.GetRelativePath(textureRoot, folder).Replace(Path.DirectorySeparatorChar, '/'))
            .OrderBy(folder => folder, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>What makes a request unusable before it writes anything. Null when it can be written.</summary>
    public static string? Validate(string root, AddMatSampleRequest request)
    {
        // A null name fails the pattern like an empty one.
        string name = request.Name ?? string.Empty;
        if (!NamePattern.IsMatch(name)) return "The name is a C# identifier: a letter, then letters and digits.";
        if (!string.IsNullOrEmpty(request.Subfolder) && !SubfolderPattern.IsMatch(request.Subfolder))
            return "The subfolder is letters, digits, spaces, underscores and dashes (and / between its parts).";
        // Written as a negation so that NaN fails too: 0 is rejected and 1 is accepted.
        if (!(request.Threshold > 0d && request.Threshold <= 1d)) return "The threshold is from 0 (excluded) to 1.";

        string enumsPath = Path.Combine(root, EnumsFile);
        string enumsText = File.ReadAllText(enumsPath);
        if (!TryFindEnumBlock(enumsText, out _, out _, out string block))
            return "Enums.MatSamples could not be found in Enums.cs.";
        // Only whole words match, so "Ok" does not clash with "OkButton".
        if (Regex.IsMatch(block, $@"\b{Regex.Escape(name)}\b"))
            return $"'{name}' is already a member of Enums.MatSamples.";
        if (File.Exists(TexturePath(root, name, request.Subfolder))) return $"There is already a texture file for '{name}'.";

        return null;
    }

    /// <summary>
    /// Validate is expected to have passed. The texture, the cache copy and Enums.cs are written in
    /// that order, and none is undone if a later step throws.
    /// </summary>
    public static MatSampleAddedDto Add(string root, AddMatSampleRequest request, byte[] png)
    {
        string relativePath = RelativeTexturePath(request.Name, request.Subfolder);

        string textureFile = Path.Combine(root, TextureFolder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(textureFile)!);
        File.WriteAllBytes(textureFile, png);

        /* The same picture in the image cache, so it can be loaded before the next build copies it there. */
        string cacheFile = Path.Combine(AppPaths.ImageCache, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)!);
        File.WriteAllBytes(cacheFile, png);

        InsertEnumMember(Path.Combine(root, EnumsFile), request.Name, relativePath, request.Threshold, request.SearchArea);

        return new MatSampleAddedDto(request.Name, Path.Combine(TextureFolder, relativePath));
    }

    /// <summary>
    /// A search area is inside the 1280 x 720 screen and at least as big as the sample.
    /// Null when it is fine.
    /// </summary>
    public static string? ValidateArea(MatSampleAreaDto? area, int sampleWidth, int sampleHeight)
    {
        if (area is null) return null;

        // Example: X 1200 with Width 100 ends at 1300 and is rejected; X 1180 with Width 100 ends
        // at 1280 exactly and passes.
        if (area.X < 0 || area.Y < 0 || area.Width <= 0 || area.Height <= 0 || area.X + area.Width > 1280 || area.Y + area.Height > 720)
            return "The area is inside the screen of 1280 x 720 pixels.";

        // A sample size of 0 x 0, as ImageSize gives for an unreadable picture, lets any area pass
        // here.
        if (area.Width < sampleWidth || area.Height < sampleHeight)
            return $"The area is smaller than the sample ({sampleWidth} x {sampleHeight}).";

        return null;
    }

    public static (int Width, int Height) ImageSize(byte[] image)
    {
        using Mat mat = Cv2.ImDecode(image, ImreadModes.Color);
        // Bytes that do not decode give an empty Mat, and so (0, 0).
        return mat.Empty() ? (0, 0) : (mat.Width, mat.Height);
    }

    /// <summary>One <c>[SampleFile]</c> attribute, on one line.</summary>
    public static string AttributeText(string relativePath, double threshold, MatSampleAreaDto? area)
    {
        // At most two decimals, with a '.' whatever the culture, as a C# literal needs. Example:
        // 0.857 gives "0.86" and 1 gives "1".
        string thresholdText = threshold.ToString("0.##", CultureInfo.InvariantCulture);
        // The four numbers after the threshold are the form ArgumentsPattern reads back as an
        // area.
        string areaText = area is null ? string.Empty : $", {area.X}, {area.Y}, {area.Width}, {area.Height}";

        return $"[SampleFile(@\"{relativePath}\", {thresholdText}{areaText})]";
    }

    /* ------------------------------------------------------------- internals ----- */

    /// <summary>
    /// One member of the enum, as written, with where its attribute is in the text.
    /// </summary>
    internal sealed record SourceSample(
        string Name,
        string File,
        double Threshold,
        MatSampleAreaDto? Area,
        bool HasMatchMode,
        int AttributeIndex,
        int AttributeLength);

    /// <summary>
    /// The attribute must be on one line with no ']' in its arguments, and the member name must be
    /// followed by a comma. Members of any other shape are not found.
    /// </summary>
    private static readonly Regex MemberPattern = new(
        @"\[SampleFile\((?<args>[^\]\r\n]*)\)\]\s*(?<name>[A-Za-z][A-Za-z0-9]*)\s*,",
        RegexOptions.Compiled);

    /// <summary>
    /// After the file and an unsigned threshold comes either four unsigned integers (an area) or
    /// one dotted name (a match mode), or nothing. Anything else fails the match.
    /// </summary>
    private static readonly Regex ArgumentsPattern = new(
        @"^\s*@?""(?<file>[^""]+)""\s*,\s*(?<threshold>[0-9]*\.?[0-9]+)\s*" +
        @"(?:,\s*(?<x>\d+)\s*,\s*(?<y>\d+)\s*,\s*(?<width>\d+)\s*,\s*(?<height>\d+)\s*" +
        @"|(?<mode>,\s*[A-Za-z.]+\s*))?$",
        RegexOptions.Compiled);

    /// <summary>The members of Enums.MatSamples, in the order they are declared.</summary>
    internal static IReadOnlyList<SourceSample> ParseSamples(string enumsText)
    {
        List<SourceSample> samples = [];
        // No enum block gives an empty list.
        if (!TryFindEnumBlock(enumsText, out int blockStart, out _, out string block)) return samples;

        foreach (Match member in MemberPattern.Matches(block))
        {
            Match arguments = ArgumentsPattern.Match(member.Groups["args"].Value);
            // Attributes in any other shape are skipped, so List and Update never see them.
            if (!arguments.Success) continue;

            // A run of digits beyond int range makes int.Parse throw.
            MatSampleAreaDto? area = arguments.Groups["x"].Success
                ? new MatSampleAreaDto(
                    int.Parse(arguments.Groups["x"].Value),
                    int.Parse(arguments.Groups["y"].Value),
                    int.Parse(arguments.Groups["width"].Value),
                    int.Parse(arguments.Groups["height"].Value))
                : null;

            // Match indexes are relative to the block. The block starts at the enum's '{', so
            // adding blockStart gives an index into the whole file.
            int attributeStart = blockStart + member.Index;
            // The length runs from '[' through ")]". Example: member at 10, args at 22 with length
            // 20, gives 22 + 20 + 2 - 10 = 34.
            int attributeLength = member.Groups["args"].Index + member.Groups["args"].Length + ")]".Length - member.Index;

            samples.Add(new SourceSample(
                member.Groups["name"].Value,
                arguments.Groups["file"].Value.Replace('\\', '/'),
                double.Parse(arguments.Groups["threshold"].Value, CultureInfo.InvariantCulture),
                area,
                arguments.Groups["mode"].Success,
                attributeStart,
                attributeLength));
        }

        return samples;
    }

    /// <summary>
    /// The sample's picture: in the repository's Texture folder, or else in the image cache.
    /// Null when neither has it.
    /// </summary>
    private static string? PicturePath(string? root, string file)
    {
        if (root is not null)
        {
            string textureFile = Path.Combine(root, TextureFolder, file);
            if (File.Exists(textureFile)) return textureFile;
        }

        string cacheFile = Path.Combine(AppPaths.ImageCache, file);
        return File.Exists(cacheFile) ? cacheFile : null;
    }

    /// <summary>
    /// The samples as declared in Enums.cs, then the loaded ones that are not declared there,
    /// read back from the loaded sample itself.
    /// </summary>
    public static IReadOnlyList<MatSampleInfoDto> List(string? root)
    {
        List<MatSampleInfoDto> samples = [];
        HashSet<string> names = [];

        // With no repository, only the loaded samples are listed.
        if (root is not null)
        {
            string enumsText = File.ReadAllText(Path.Combine(root, EnumsFile));
            foreach (SourceSample sample in ParseSamples(enumsText))
            {
                string? picture = PicturePath(root, sample.File);
                (int width, int height) = picture is null ? (0, 0) : ImageSize(File.ReadAllBytes(picture));

                names.Add(sample.Name);
                // The last value is false for members with a match mode, which ValidateUpdate
                // refuses to edit.
                samples.Add(new MatSampleInfoDto(sample.Name, sample.File, sample.Threshold, sample.Area, width, height, !sample.HasMatchMode));
            }
        }

        try
        {
            foreach (MatSamples key in SMatSamples.GetKeys())
            {
                string name = key.ToString();
                // A declared member takes precedence over the loaded sample of the same name.
                if (names.Contains(name)) continue;

                MatSample loaded = SMatSamples.Get(key);
                Rect? area = loaded.FindingArea;
                // Loaded-only samples always get false for the last value, since they have no
                // attribute to rewrite.
                samples.Add(new MatSampleInfoDto(
                    name,
                    FileOf(loaded.PathFile),
                    loaded.Threshold,
                    area is null ? null : new MatSampleAreaDto(area.Value.X, area.Value.Y, area.Value.Width, area.Value.Height),
                    loaded.Width,
                    loaded.Height,
                    false));
            }
        }
        catch (Exception)
        {
            // The loaded samples could not be read: the declared ones are the whole list then.
        }

        // Declared and loaded samples are sorted together, by name, ignoring case.
        return samples.OrderBy(sample => sample.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>A loaded sample's path relative to the image cache, '/' separated, or its file name.</summary>
    private static string FileOf(string path)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;

        // The trailing separator keeps a sibling such as "ImageCache2" from passing as a path
        // inside the cache.
        string cacheRoot = Path.GetFullPath(AppPaths.ImageCache).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);

        return full.StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase)
            ? full[cacheRoot.Length..].Replace('\\', '/')
            : Path.GetFileName(full);
    }

    /// <summary>The picture, as PNG, or null: no such file, and not one loaded in memory either.</summary>
    public static byte[]? ReadImage(string? root, string name)
    {
        if (root is not null)
        {
            SourceSample? sample = ParseSamples(File.ReadAllText(Path.Combine(root, EnumsFile)))
                .FirstOrDefault(sample => sample.Name == name);

            // A declared member without a picture falls through to the loaded sample.
            string? picture = sample is null ? null : PicturePath(root, sample.File);
            if (picture is not null) return File.ReadAllBytes(picture);
        }

        // IsDefined turns away numeric strings such as "42", which TryParse alone would accept.
        if (!Enum.TryParse(name, out MatSamples key) || !Enum.IsDefined(key)) return null;

        try
        {
            // Any failure, whether in Get or in the encoding, gives null.
            Cv2.ImEncode(".png", SMatSamples.Get(key).OrgSample, out byte[] image);
            return image;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The member of the enum a name stands for, with the path of its picture.</summary>
    internal static (SourceSample Source, string? Image)? FindSource(string root, string name)
    {
        SourceSample? sample = ParseSamples(File.ReadAllText(Path.Combine(root, EnumsFile))).FirstOrDefault(sample => sample.Name == name);
        return sample is null ? null : (sample, PicturePath(root, sample.File));
    }

    /// <summary>What makes an edit unusable before it writes anything. Null when it can.</summary>
    public static string? ValidateUpdate(string root, string name, UpdateMatSampleRequest request, (int Width, int Height)? imageSize, out bool isMissing, out bool isNotEditable)
    {
        isMissing = false;
        isNotEditable = false;

        // Names are compared case-sensitively.
        SourceSample? sample = ParseSamples(File.ReadAllText(Path.Combine(root, EnumsFile))).FirstOrDefault(sample => sample.Name == name);
        if (sample is null)
        {
            isMissing = true;
            return $"'{name}' is not defined by a [SampleFile] in Enums.cs.";
        }

        if (sample.HasMatchMode)
        {
            isNotEditable = true;
            return $"'{name}' has a match mode of its own in the attribute, which this tool does not write.";
        }

        if (!(request.Threshold > 0d && request.Threshold <= 1d)) return "The threshold is from 0 (excluded) to 1.";

        // A new picture's size, when one is given, is what the area is checked against. Otherwise
        // the current picture's size is used, and 0 x 0 when there is none.
        string? picture = PicturePath(root, sample.File);
        (int width, int height) = imageSize ?? (picture is null ? (0, 0) : ImageSize(File.ReadAllBytes(picture)));

        return ValidateArea(request.SearchArea, width, height);
    }

    /// <summary>
    /// Writes the sample's picture, when one is given, and replaces its attribute in place with
    /// <see cref="AttributeText"/>.
    /// </summary>
    public static void Update(string root, string name, UpdateMatSampleRequest request, byte[]? png)
    {
        string enumsPath = Path.Combine(root, EnumsFile);

        string enumsText = File.ReadAllText(enumsPath);
        // First throws for an undeclared name, so ValidateUpdate is expected to have passed.
        SourceSample sample = ParseSamples(enumsText).First(sample => sample.Name == name);

        if (png is not null)
        {
            // The picture keeps the file path already in the attribute; only its content changes.
            string textureFile = Path.Combine(root, TextureFolder, sample.File);
            Directory.CreateDirectory(Path.GetDirectoryName(textureFile)!);
            File.WriteAllBytes(textureFile, png);

            // The same picture in the image cache, so it can be loaded before the next build copies it there.
            string cacheFile = Path.Combine(AppPaths.ImageCache, sample.File);
            Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)!);
            File.WriteAllBytes(cacheFile, png);
        }

        string attribute = AttributeText(sample.File, request.Threshold, request.SearchArea);
        // The index and length come from this same text, so the splice replaces only
        // "[SampleFile(...)]". The member name and the whitespace around it stay.
        WriteEnums(enumsPath, enumsText[..sample.AttributeIndex] + attribute + enumsText[(sample.AttributeIndex + sample.AttributeLength)..]);
    }

    private static string TexturePath(string root, string name, string? subfolder)
        => Path.Combine(root, TextureFolder, RelativeTexturePath(name, subfolder));

    /// <summary>
    /// '/' on every platform; this same string goes into the attribute.
    /// </summary>
    private static string RelativeTexturePath(string name, string? subfolder)
        => string.IsNullOrEmpty(subfolder) ? $"{name}.png" : $"{subfolder}/{name}.png";

    private static void InsertEnumMember(string enumsPath, string name, string relativePath, double threshold, MatSampleAreaDto? area)
    {
        string text = File.ReadAllText(enumsPath);
        if (!TryFindEnumBlock(text, out _, out int closeBrace, out _))
            throw new InvalidOperationException("Enums.MatSamples could not be found in Enums.cs.");

        // The new member goes before the enum's closing brace, with a blank line above and below it.
        string before = text[..closeBrace].TrimEnd();
        // The indentation is fixed at 12 spaces for the member and 8 for the brace, with "\n" line
        // endings. TrimEnd leaves exactly one blank line above the new member.
        string member = $"{before}\n\n            {AttributeText(relativePath, threshold, area)}\n            {name},\n\n        }}";

        // Skipping past the old '}' avoids doubling it, since the new text already ends with one.
        WriteEnums(enumsPath, member + text[(closeBrace + 1)..]);
    }

    /// <summary>
    /// Writes the text to a temporary file first, then moves it over Enums.cs.
    /// </summary>
    private static void WriteEnums(string enumsPath, string text)
    {
        // The temporary file sits next to Enums.cs so the move stays in one folder. The GUID keeps
        // two writers from sharing a temporary name.
        string temporary = enumsPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllText(temporary, text);
        File.Move(temporary, enumsPath, overwrite: true);
    }

    /// <summary>
    /// The index of the enum's '{' and of its matching '}', and the text from the first up to the second.
    /// </summary>
    private static bool TryFindEnumBlock(string text, out int openIndex, out int closeIndex, out string block)
    {
        openIndex = closeIndex = -1;
        block = string.Empty;

        // Only the first occurrence of the declaration is used.
        int declaration = text.IndexOf(EnumDeclaration, StringComparison.Ordinal);
        if (declaration < 0) return false;

        openIndex = text.IndexOf('{', declaration);
        if (openIndex < 0) return false;

        int depth = 0;
        // Depth is 1 at the opening brace; the '}' that brings it back to 0 closes the enum.
        for (int i = openIndex; i < text.Length; i++)
        {
            if (text[i] == '{') depth++;
            else if (text[i] == '}' && --depth == 0) { closeIndex = i; break; }
        }

        // Unbalanced braces mean no block.
        if (closeIndex < 0) return false;

        // The block includes the '{' and stops before the '}'.
        block = text[openIndex..closeIndex];
        return true;
    }
}
