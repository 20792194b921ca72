/*
 * Kinds of value an entry can hold, saved to JSON as their integer values.
 */
namespace GlobalVarEditor.Models;

public enum GVType
{
    Int,
    Double,
    String,
    Long,
    Bool,
    Datetime,
    Color
}
