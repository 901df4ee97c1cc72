/*
 * Provides file, directory and assembly-loading helpers. Each helper forwards to a delegate that
 * is bound once, when the class initializes. Bind looks for a public static method with the same
 * name on a StardewModdingAPI.ModFiles type, if an assembly with that name is already loaded.
 * Otherwise it uses the matching System.IO call or Assembly.LoadFrom. ReadAllLines, GetFiles and
 * GetDirectories are built on the OpenRead and enumeration delegates, so they follow whichever
 * backing those delegates got.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DalroVel.Shared;

internal static class PackageFiles
{
    public static bool FileExists(string path) => ExistsImpl(path);
    public static bool IsArchivePath(string path) => ArchiveImpl(path);
    public static bool DirectoryExists(string path) => DirectoryImpl(path);
    public static string ReadAllText(string path) => TextImpl(path);
    /// <summary>
    /// Reads through OpenRead instead of File, so the lines come from the same backing as OpenRead.
    /// Disposing the reader also disposes the stream.
    /// </summary>
    public static string[] ReadAllLines(string path)
    {
        var lines = new List<string>();
        using var reader = new StreamReader(OpenRead(path));
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            lines.Add(line);
        return [.. lines];
    }
    public static byte[] ReadAllBytes(string path) => BytesImpl(path);
    public static Stream OpenRead(string path) => StreamImpl(path);
    public static Assembly LoadAssembly(string path) => AssemblyImpl(path);
    public static IEnumerable<string> EnumerateFiles(string path, string pattern = "*", SearchOption search = SearchOption.TopDirectoryOnly) =>
        FilesImpl(path, pattern, search);
    public static IEnumerable<string> EnumerateDirectories(string path, string pattern = "*", SearchOption search = SearchOption.TopDirectoryOnly) =>
        DirectoriesImpl(path, pattern, search);
    /// <summary>
    /// Materializes the lazy enumeration into an array.
    /// </summary>
    public static string[] GetFiles(string path, string pattern = "*", SearchOption search = SearchOption.TopDirectoryOnly) =>
        [.. EnumerateFiles(path, pattern, search)];
    public static string[] GetDirectories(string path, string pattern = "*", SearchOption search = SearchOption.TopDirectoryOnly) =>
        [.. EnumerateDirectories(path, pattern, search)];
    /// <summary>
    /// Static initializers run in textual order, so this field must stay above the Bind calls. If
    /// it were moved below them, Api would still be null and every helper would silently use its
    /// fallback.
    /// </summary>
    private static readonly Type? Api = AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(assembly => assembly.GetName().Name == "StardewModdingAPI")?.GetType("StardewModdingAPI.ModFiles");
    /// <summary>
    /// Without the hosting API, no path counts as an archive.
    /// </summary>
    private static readonly Func<string, bool> ArchiveImpl = Bind<Func<string, bool>>("IsArchivePath", _ => false);
    private static readonly Func<string, bool> ExistsImpl = Bind<Func<string, bool>>("FileExists", File.Exists);
    private static readonly Func<string, bool> DirectoryImpl = Bind<Func<string, bool>>("DirectoryExists", Directory.Exists);
    private static readonly Func<string, string> TextImpl = Bind<Func<string, string>>("ReadAllText", File.ReadAllText);
    private static readonly Func<string, byte[]> BytesImpl = Bind<Func<string, byte[]>>("ReadAllBytes", File.ReadAllBytes);
    private static readonly Func<string, Stream> StreamImpl = Bind<Func<string, Stream>>("OpenRead", path => File.OpenRead(path));
    private static readonly Func<string, string, SearchOption, IEnumerable<string>> FilesImpl =
        Bind<Func<string, string, SearchOption, IEnumerable<string>>>("EnumerateFiles", Directory.EnumerateFiles);
    private static readonly Func<string, string, SearchOption, IEnumerable<string>> DirectoriesImpl =
        Bind<Func<string, string, SearchOption, IEnumerable<string>>>("EnumerateDirectories", Directory.EnumerateDirectories);
    private static readonly Func<string, Assembly> AssemblyImpl = Bind<Func<string, Assembly>>("LoadAssembly", Assembly.LoadFrom);
    /// <summary>
    /// If a method is found but its signature doesn't match T, CreateDelegate throws, and the whole
    /// class then fails to initialize. If there is no API type or no method with that name, the
    /// fallback is used.
    /// </summary>
    private static T Bind<T>(string name, T fallback) where T : class
    {
        var method = Api?.GetMethod(name, BindingFlags.Public | BindingFlags.Static);
        return method is null ? fallback : (T)(object)method.CreateDelegate(typeof(T));
    }
}
