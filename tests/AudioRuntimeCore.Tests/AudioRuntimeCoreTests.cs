/*
 * Tests the audio core by writing tiny C programs that print each runtime call's return value,
 * building them through the example host's Build and running them with SDL's disk audio driver.
 * Each test then checks the printed results, the MIDI file written, or the raw samples. Run owns
 * the temporary folder that Samples and the file checks then read. AssertTone measures a sound's
 * length and frequency from its samples using Rate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RuntimeCore.Audio;
using Xunit;

namespace RuntimeCore.Tests;

public class AudioRuntimeCoreTests
{
    static readonly AudioRuntimeCore Core = new();
    /// <summary>
    /// Lengths given to AssertTone are in samples at this rate, so a 500 ms beep is Rate / 2 =
    /// 11025 samples.
    /// </summary>
    const int Rate = 22050;

    [Theory]
    [InlineData("C", "int", "const char *", "int")]
    [InlineData("Pascal", "Integer", "String", "Boolean")]
    public void BindingsCallTheCoresFunctionsWithTheLanguagesTypes(string language, string integerType, string stringType, string booleanType)
    {
        var members = Core.LanguageBindings[language]().Members;
        string source = Core.GetSourceTemplate(new RuntimeCoreContext());
        // The member indices used below depend on the members coming in the same order as
        // Definition.Functions.
        Assert.Equal(Core.Definition.Functions, members.Select(member => member.CSymbol));
        Assert.All(members, member => Assert.Contains($"static int {member.CSymbol}(", source));
        Assert.All(members, member => Assert.Equal(booleanType, member.ReturnType));
        Assert.Equal([integerType, integerType, integerType], members[0].Parameters.Select(parameter => parameter.Type));
        Assert.Equal(stringType, members[1].Parameters[0].Type);
    }

    [Fact]
    public void BeepPlaysItsFrequencyForItsDuration()
    {
        // The 20001 Hz beep returns 0 and adds no sound, so only the 440 Hz tone is expected in
        // the output.
        var (results, folder) = Run("rb_audio_beep(440, 500, 100)", "rb_audio_beep(20001, 500, 100)", "rb_audio_close()");
        Assert.Equal([1, 0, 1], results);
        AssertTone(Samples(folder), 440, Rate / 2);
    }

    [Fact]
    public void MidiSaveWritesTheNotesInTimeOrder()
    {
        var (results, folder) = Run("rb_audio_midi_begin(\"song.mid\", 120)", "rb_audio_midi_note(1, 64, 100, 500, 500)",
            "rb_audio_midi_note(0, 60, 90, 0, 500)", "rb_audio_midi_note(0, 60, 0, 0, 500)", "rb_audio_midi_note(0, 60, 90, 599999, 2)",
            "rb_audio_midi_save()");
        // The note with velocity 0 and the one starting at 599999 ms both return 0, so only two
        // notes reach the file.
        Assert.Equal([1, 1, 1, 0, 0, 1], results);
        // The channel 1 note was added first but is expected after the channel 0 note, which
        // follows from time ordering.
        byte[] track = [0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20, 0, 0x90, 60, 90, 0x83, 0x60, 0x80, 60, 0, 0, 0x91, 64, 100,
            0x83, 0x60, 0x81, 64, 0, 0, 0xFF, 0x2F, 0];
        Assert.Equal([.. "MThd"u8, 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0, .. "MTrk"u8, 0, 0, 0, (byte)track.Length, .. track],
            File.ReadAllBytes(Path.Combine(folder, "song.mid")));
    }

    [Fact]
    public void MidiCancelWritesNoFile()
    {
        var (results, folder) = Run("rb_audio_midi_begin(\"song.mid\", 120)", "rb_audio_midi_note(0, 60, 90, 0, 500)",
            "rb_audio_midi_cancel()", "rb_audio_midi_save()", "rb_audio_midi_cancel()");
        Assert.Equal([1, 1, 1, 0, 0], results);
        Assert.False(File.Exists(Path.Combine(folder, "song.mid")));
    }

    [Fact]
    public void PlayMidiPlaysTheWrittenFileForItsLength()
    {
        var (results, folder) = Run("rb_audio_midi_begin(\"song.mid\", 90)", "rb_audio_midi_note(3, 69, 127, 0, 1000)", "rb_audio_midi_save()",
            "rb_audio_play_midi(\"song.mid\")", "rb_audio_play_midi(\"program.c\")", "rb_audio_close()");
        // Playing program.c, which is C source rather than MIDI, returns 0.
        Assert.Equal([1, 1, 1, 1, 0, 1], results);
        // Note 69 for 1000 ms is expected to sound as 440 Hz for Rate samples.
        AssertTone(Samples(folder), 440, Rate);
    }

    [Fact]
    public void CloseCancelsTheMidiFileAndABeepOpensTheDeviceAgain()
    {
        var (results, folder) = Run("rb_audio_beep(440, 100, 100)", "rb_audio_midi_begin(\"song.mid\", 120)", "rb_audio_close()",
            "rb_audio_midi_save()", "rb_audio_beep(880, 200, 100)", "rb_audio_close()");
        // Close cancels the pending MIDI file, so the later save returns 0.
        Assert.Equal([1, 1, 1, 0, 1, 1], results);
        Assert.False(File.Exists(Path.Combine(folder, "song.mid")));
        // Only the 880 Hz, 200 ms beep (4410 samples) is expected in out.raw.
        AssertTone(Samples(folder), 880, Rate / 5);
    }

    // Builds the calls into a program through the example host's build step and runs it with SDL's disk driver;
    // returns what each call returned and the program's folder.
    static (int[] Results, string Folder) Run(params string[] calls)
    {
        string folder = Directory.CreateTempSubdirectory("audio-test-").FullName;
        string program = Path.Combine(folder, "program.c");
        File.WriteAllText(program, "int main(void) {\n" + string.Concat(calls.Select(call => $"    printf(\"%d\\n\", {call});\n")) + "    return 0;\n}\n");
        string executable = AudioHost.Program.Build(program, out string errors) ?? throw new InvalidOperationException(errors);
        var start = new ProcessStartInfo(executable) { WorkingDirectory = folder, RedirectStandardOutput = true };
        // The disk driver writes mixed audio to a file instead of a device; the relative name
        // resolves inside the working directory, the test's folder.
        start.Environment["SDL_AUDIODRIVER"] = "disk";
        start.Environment["SDL_DISKAUDIOFILE"] = "out.raw";
        using Process process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        // RemoveEmptyEntries drops the empty piece after the final newline; any non-numeric output
        // makes int.Parse throw.
        return (output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray(), folder);
    }

    static short[] Samples(string folder)
    {
        byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "out.raw"));
        // Pairs of bytes become Int16 samples in the machine's byte order; an odd trailing byte is
        // ignored.
        return Enumerable.Range(0, bytes.Length / 2).Select(i => BitConverter.ToInt16(bytes, i * 2)).ToArray();
    }

    // The sound, from its first to its last sample that isn't silent, lasts about the given length, at about the frequency.
    static void AssertTone(short[] samples, int frequency, int length)
    {
        int first = Array.FindIndex(samples, sample => sample != 0), last = Array.FindLastIndex(samples, sample => sample != 0);
        Assert.InRange(last - first, length * 0.98, length * 1.02);
        // A sample of zero counts as non-negative in this sign comparison.
        int crossings = Enumerable.Range(first, last - first).Count(i => samples[i] < 0 != samples[i + 1] < 0);
        // Each period has two sign changes: 440 Hz over 11025 samples gives about 440 crossings,
        // and 440 × 22050 / 2 / 11025 = 440.
        Assert.InRange(crossings * Rate / 2.0 / (last - first), frequency * 0.98, frequency * 1.02);
    }
}
