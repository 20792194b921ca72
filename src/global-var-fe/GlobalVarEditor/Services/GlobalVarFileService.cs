/*
 * Reads and writes the editor's file format, a JSON array of objects with name, type and value.
 * Load turns each object into a GlobalVarEntry and lets an integer type field override the type
 * detected from the value. Save writes each entry's type number and converts its value text into a
 * JSON string, boolean or number chosen by that type, throwing FormatException when the text does
 * not fit.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using GlobalVarEditor.Models;

namespace GlobalVarEditor.Services;

public static class GlobalVarFileService
{
    public static ObservableCollection<GlobalVarEntry> Load(string filePath)
    {
        var json = File.ReadAllText(filePath, Encoding.UTF8);
        var entries = new ObservableCollection<GlobalVarEntry>();

        using var doc = JsonDocument.Parse(json);

        // Any other root, such as a single object, is rejected; malformed JSON has already thrown
        // in Parse.
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException("Il file JSON non contiene un array nella radice.");

        foreach (var element in doc.RootElement.EnumerateArray())
        {
            // A missing or null name becomes an empty string.
            var name = element.TryGetProperty("name", out var nameProp)
                ? nameProp.GetString() ?? ""
                : "";

            var value = "";
            if (element.TryGetProperty("value", out var valueProp))
            {
                // Values are reduced to text because the entry stores text; numbers keep their raw
                // form, so 1.50 stays "1.50" and is detected as Double, while 7 becomes Int.
                value = valueProp.ValueKind switch
                {
                    JsonValueKind.String => valueProp.GetString() ?? "",
                    JsonValueKind.True => "true",
                    JsonValueKind.False => "false",
                    JsonValueKind.Number => valueProp.GetRawText(),
                    _ => valueProp.ToString()
                };
            }

            var entry = new GlobalVarEntry
            {
                Name = name,
                Value = value
            };

            // Set after Value because assigning Value re-detects the type, so a stored type wins:
            // value 7 with type 1 stays Double. A missing or non-numeric type keeps the detected
            // one.
            if (element.TryGetProperty("type", out var typeProp)
                && typeProp.ValueKind == JsonValueKind.Number && typeProp.TryGetInt32(out var type))
                entry.Type = (GVType)type;

            entries.Add(entry);
        }

        return entries;
    }

    public static void Save(string filePath, ObservableCollection<GlobalVarEntry> entries)
    {
        var options = new JsonWriterOptions { Indented = true };

        // The whole document is built in memory and written in one step, so a FormatException from
        // any entry leaves the target file untouched.
        using var stream = new MemoryStream();
        // The inner using disposes the writer, flushing its buffer into the stream before ToArray
        // reads it.
        using (var writer = new Utf8JsonWriter(stream, options))
        {
            writer.WriteStartArray();

            foreach (var entry in entries)
            {
                writer.WriteStartObject();
                writer.WriteString("name", entry.Name ?? "");
                writer.WriteNumber("type", (int)entry.Type);

                // The type decides the JSON kind of the value; Datetime and Color, like Int and
                // Long, must hold an integer.
                switch (entry.Type)
                {
                    case GVType.String:
                        writer.WriteString("value", entry.Value ?? "");
                        break;

                    case GVType.Bool:
                        writer.WriteBoolean("value", ParseBool(entry.Value, entry.Name));
                        break;

                    case GVType.Double:
                        writer.WriteNumber("value", ParseDouble(entry.Value, entry.Name));
                        break;

                    case GVType.Int:
                    case GVType.Long:
                    case GVType.Datetime:
                    case GVType.Color:
                    default:
                        writer.WriteNumber("value", ParseLong(entry.Value, entry.Name));
                        break;
                }

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        File.WriteAllBytes(filePath, stream.ToArray());
    }

    /// <summary>
    /// Accepts true or false in any letter case, plus 1 and 0; anything else throws with the entry
    /// name in the message.
    /// </summary>
    private static bool ParseBool(string? value, string name)
    {
        if (bool.TryParse(value, out var result))
            return result;

        if (value == "1") return true;
        if (value == "0") return false;

        throw new FormatException($"Valore booleano non valido per '{name}': '{value}'. Usare true/false.");
    }

    /// <summary>
    /// Tries invariant culture first so 1.5 always parses, then the current culture, so 1,5 parses
    /// under a culture with a comma decimal separator.
    /// </summary>
    private static double ParseDouble(string? value, string name)
    {
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            return result;

        if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
            return result;

        throw new FormatException($"Valore numerico (double) non valido per '{name}': '{value}'.");
    }

    /// <summary>
    /// Integer style only, so text like 1.0 or 1e3 throws and stops the save.
    /// </summary>
    private static long ParseLong(string? value, string name)
    {
        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            return result;

        throw new FormatException($"Valore intero non valido per '{name}': '{value}'.");
    }
}
