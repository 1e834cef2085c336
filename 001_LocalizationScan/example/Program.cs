// Prints every localizable key found under a folder, one a line, sorted.
using LocalizationScan;

if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: dotnet run --project 001_LocalizationScan/example -- <folder>");
    return 1;
}

foreach (var key in KeyScanner.ScanFolder(args[0]).Order(StringComparer.Ordinal))
{
    Console.WriteLine(key);
}
return 0;
