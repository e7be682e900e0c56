using System;
using System.Collections.Generic;

namespace RuntimeCore;

// The shared runtime-core types: a host program that builds C and Pascal programs loads each core through them.
public interface IRuntimeCore
{
    RuntimeCoreDefinition Definition { get; }
    /// <summary>
    /// Keyed by language id. Each value is called to build that language's binding, so every lookup
    /// builds a new one.
    /// </summary>
    IReadOnlyDictionary<string, Func<RuntimeLanguageBinding>> LanguageBindings { get; }
    string GetSourceTemplate(RuntimeCoreContext context);
}

public sealed record RuntimeCoreDefinition(
    string Id,
    string DisplayName,
    string Description,
    IReadOnlyList<string> Dependencies,
    IReadOnlyList<string> Functions,
    bool RequiresGraphics,
    bool RequiresInput,
    IReadOnlyList<string> Languages,
    string? InitializerSymbol,
    bool RequiresSdl);

public sealed record RuntimeLanguageBinding(string LanguageId, IReadOnlyList<string> Imports, IReadOnlyList<RuntimeLanguageMember> Members);

/// <summary>
/// CSymbol names the C function in the core's source that the member calls. The tests expect each
/// to be defined there as static int.
/// </summary>
public sealed record RuntimeLanguageMember(
    RuntimeLanguageMemberKind Kind,
    string Name,
    IReadOnlyList<RuntimeLanguageParameter> Parameters,
    string ReturnType,
    string Documentation,
    string CSymbol);

/// <summary>
/// Function is the only kind so far.
/// </summary>
public enum RuntimeLanguageMemberKind { Function }

public sealed record RuntimeLanguageParameter(string Name, string Type);

// What the host knows of the program it builds; the audio core's source does not depend on it.
public sealed record RuntimeCoreContext;
