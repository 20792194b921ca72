/*
 * Tests for loading and saving global variable files and for detecting an entry's type from its
 * text value. Each test gets its own temp file, which Load reads or Save writes, and which is
 * deleted afterwards. The stored type numbers are 0 Int, 1 Double, 2 String, 3 Long, 4 Bool and 6
 * Color.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using GlobalVarEditor.Models;
using GlobalVarEditor.Services;
using Xunit;

namespace GlobalVarEditor.Tests;

public class GlobalVarEditorTests : IDisposable
{
    /// <summary>
    /// GetTempFileName creates an empty file with a unique name, and xUnit builds a new instance
    /// for each test, so tests never share a file.
    /// </summary>
    private readonly string _path = Path.GetTempFileName();

    public void Dispose() => File.Delete(_path);

    [Fact]
    public void Open_LoadsEachNameValueAndStoredType()
    {
        // 3000000000 is above int.MaxValue, so it is stored as type 3. "007" is stored as type 2,
        // which checks that Load keeps the stored type rather than deriving one from the digits.
        File.WriteAllText(_path, """
            [
              { "name": "intero", "type": 0, "value": 42 },
              { "name": "lungo", "type": 3, "value": 3000000000 },
              { "name": "decimale", "type": 1, "value": 1.5 },
              { "name": "attivo", "type": 4, "value": true },
              { "name": "testo", "type": 2, "value": "ciao" },
              { "name": "codice", "type": 2, "value": "007" },
              { "name": "sfondo", "type": 6, "value": 16711680 }
            ]
            """);

        var entries = GlobalVarFileService.Load(_path);

        // Values are compared as text, so JSON true comes back as "true" and 1.5 as "1.5".
        Assert.Equal(
            [("intero", "42", GVType.Int), ("lungo", "3000000000", GVType.Long), ("decimale", "1.5", GVType.Double),
             ("attivo", "true", GVType.Bool), ("testo", "ciao", GVType.String),
             ("codice", "007", GVType.String), ("sfondo", "16711680", GVType.Color)],
            entries.Select(e => (e.Name, e.Value, e.Type)));
    }

    [Fact]
    public void Save_WritesNameTypeNumberAndValueOfItsJsonKind()
    {
        // No Type is set here, so the type numbers Save writes come from detection on each Value.
        var entries = new ObservableCollection<GlobalVarEntry>
        {
            new() { Name = "intero", Value = "42" },
            new() { Name = "lungo", Value = "3000000000" },
            new() { Name = "decimale", Value = "1.5" },
            new() { Name = "attivo", Value = "false" },
            new() { Name = "testo", Value = "ciao" }
        };

        GlobalVarFileService.Save(_path, entries);

        using var doc = JsonDocument.Parse(File.ReadAllText(_path));
        var saved = doc.RootElement.EnumerateArray().ToArray();
        Assert.Equal(["intero", "lungo", "decimale", "attivo", "testo"], saved.Select(e => e.GetProperty("name").GetString()));
        Assert.Equal([0, 3, 1, 4, 2], saved.Select(e => e.GetProperty("type").GetInt32()));
        Assert.Equal(42, saved[0].GetProperty("value").GetInt32());
        Assert.Equal(3000000000L, saved[1].GetProperty("value").GetInt64());
        Assert.Equal(1.5, saved[2].GetProperty("value").GetDouble());
        // A Bool entry is written as the JSON literal false, not as the string "false".
        Assert.Equal(JsonValueKind.False, saved[3].GetProperty("value").ValueKind);
        Assert.Equal("ciao", saved[4].GetProperty("value").GetString());
    }

    /// <summary>
    /// 2147483647 is int.MaxValue and stays Int, while one above it or -2147483649, one below
    /// int.MinValue, becomes Long.
    /// </summary>
    [Theory]
    [InlineData("", GVType.String)]
    [InlineData("true", GVType.Bool)]
    [InlineData("2147483647", GVType.Int)]
    [InlineData("2147483648", GVType.Long)]
    [InlineData("-2147483649", GVType.Long)]
    [InlineData("3.14", GVType.Double)]
    [InlineData("rosso", GVType.String)]
    public void Edit_SettingValueRedetectsTypeAndNotifies(string value, GVType expected)
    {
        // The entry starts from non-numeric text, so every case assigns a different value.
        var entry = new GlobalVarEntry { Value = "iniziale" };
        var changed = new List<string?>();
        entry.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        entry.Value = value;

        Assert.Equal(expected, entry.Type);
        Assert.Contains(nameof(GlobalVarEntry.Value), changed);
    }

    [Fact]
    public void Open_RootNotAnArray_ThrowsInvalidDataException()
    {
        // The root here is an object, not the array Load expects.
        File.WriteAllText(_path, """{ "name": "x", "value": 1 }""");

        Assert.Throws<InvalidDataException>(() => GlobalVarFileService.Load(_path));
    }
}
