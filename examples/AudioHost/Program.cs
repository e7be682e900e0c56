using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RuntimeCore;
using RuntimeCore.Audio;

namespace AudioHost;

// Example: plays the part of the host program that loads runtime cores; that host is not part of this project.
public static class Program
{
    static readonly IRuntimeCore Core = new AudioRuntimeCore();

    public static int Main(string[] args)
    {
        // The bindings mode only prints the core's description and members; it never builds or
        // runs anything.
        if (args.Length == 2 && args[0] == "bindings") return PrintBindings(args[1]);
        if (args.Length != 2 || args[0] != "run")
        {
            Console.Error.WriteLine("usage: AudioHost bindings <language> | run <program.c>");
            return 2;
        }
        // Only run reaches this point. A usage error returns 2 and a compile failure returns 1;
        // otherwise the built program's own exit code is returned.
        string? executable = Build(args[1], out string errors);
        if (executable == null)
        {
            Console.Error.Write(errors);
            return 1;
        }
        using Process program = Process.Start(executable)!;
        program.WaitForExit();
        return program.ExitCode;
    }

    static int PrintBindings(string language)
    {
        Console.WriteLine($"{Core.Definition.DisplayName}: {Core.Definition.Description}");
        if (!Core.LanguageBindings.TryGetValue(language, out var binding))
        {
            Console.Error.WriteLine($"no binding for {language}; languages: {string.Join(", ", Core.Definition.Languages)}");
            return 1;
        }
        foreach (RuntimeLanguageMember member in binding().Members)
            Console.WriteLine($"{member.Name}({string.Join(", ", member.Parameters.Select(p => $"{p.Name}: {p.Type}"))}): {member.ReturnType}" +
                $" -> {member.CSymbol}  {member.Documentation}");
        return 0;
    }

    // Writes the core's source followed by the program into one C file and compiles it with SDL2 and libm;
    // returns the executable's path, or null with the compiler's errors.
    public static string? Build(string programPath, out string errors)
    {
        string folder = Directory.CreateTempSubdirectory("audiohost-").FullName;
        string source = Path.Combine(folder, "program.c"), executable = Path.Combine(folder, "program");
        // The core's source goes first so that its static functions are declared before the
        // program calls them.
        File.WriteAllText(source, Core.GetSourceTemplate(new RuntimeCoreContext()) + "\n" + File.ReadAllText(programPath));
        using Process compiler = Process.Start(new ProcessStartInfo("cc", [source, "-o", executable, "-lSDL2", "-lm"]) { RedirectStandardError = true })!;
        // Standard error is read to the end before waiting. Waiting first could block for good
        // once the compiler fills the pipe's buffer.
        errors = compiler.StandardError.ReadToEnd();
        compiler.WaitForExit();
        return compiler.ExitCode == 0 ? executable : null;
    }
}
